/*
 * Plain data for a mod listing; Print logs every public field to the Unity console as one JSON
 * string.
 */
using Newtonsoft.Json;
using UnityEngine;

public class ModIoSubmission
{
    public string Name = "";
    public string Summary = "";
    public string Description = "";
    public bool Visible = true;
    public string LogoFile = "";
    public string MediaZip;
    public string[] SearchTags;
    public string[] ModioTags;

    public void Print()
    {
        Debug.Log("ModIoSubmission: " + JsonConvert.SerializeObject(this));
    }
}
