using UnityEngine;

public class TestExplode : MonoBehaviour
{
    [SerializeField] private float force = 2000f;

    [SerializeField] private Vector3 pos;

    private void Update()
    {
        // Debug key 9 turns every child rigidbody into a gravity-driven body and blows it away
        // from `pos` within a 10 unit radius.
        if (Input.GetKeyDown(KeyCode.Alpha9))
        {

            Rigidbody[] rbs = GetComponentsInChildren<Rigidbody>();

            for (int i = 0; i < rbs.Length; i++)
            {
                rbs[i].useGravity = true;
                rbs[i].isKinematic = false;
                rbs[i].AddExplosionForce(force, pos, 10f);
            }
        }
    }
}
