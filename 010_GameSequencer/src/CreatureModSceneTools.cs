/*
 * Holds the editable state of one creature mod in the scene: its name and description, tag and
 * questionnaire lists, source mesh and textures, and the transforms for the capture cameras and
 * attach targets. EnsureInitialized must run before Reset, because Reset hard-asserts the
 * initialized flag. Replace runs both and then fills every field from a BSR root, which this
 * object keeps and disposes on the next Reset. UpdateAndPhotoThumbnail renders the thumbnail and
 * photo through the PhotoBooth. Copy builds a detached snapshot with duplicated lists and
 * transforms, and HasChanged compares the live object against such a snapshot field by field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Bounce;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Mathematics;
using UnityEditor;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Serialization;

public class CreatureModSceneTools : MonoBehaviour
{
    /// <summary>
    /// The height that ApplyInitialTransform scales a mesh's vertical extent to. For example, a
    /// mesh 4 units tall with this at 2 gets a uniform scale of 0.5.
    /// </summary>
    public float DefaultHeight = 2;
    
    public GameObject ImplObjects;

    public PhotoBooth PhotoBooth;
    public Transform Stage;

    public Transform WipCreatureParent;
    public GameObject Ghost;

    public Texture2D PaintNoiseGloss;
    public Texture2D PaintNoiseBump;
    public Camera OrthoCam;

    [FormerlySerializedAs("IconTransform")] 
    public Transform ThumbnailTransform;
    [FormerlySerializedAs("ScreenshotTransform")] 
    public Transform PhotoTransform;

    public Transform DefaultSceneCameraTransform;
    public Transform MaxHeightMarker;
    public Transform MinHeightMarker;

    public Transform TorchTarget;
    public Transform SpellTarget;
    public Transform HitTarget;
    public Transform HeadTarget;

    public TargetInfo[]  TargetInfos;

    public Transform ScaleHelper;
    public Vector3   ScaleHelperDefaultPosition;
    public Vector3   ScaleHelperDefaultScale;

    [NonSerialized] // serialization messes with LegacyDataConverter
    public bool     UsePaint = true;
    [NonSerialized]
    public string   DisplayName = "";
    [NonSerialized]
    public string   Description = "";
    [NonSerialized]
    public float    DefaultScale = 1;
    [NonSerialized]
    public bool     ShouldAutoScale = true;
    [NonSerialized]
    public bool     ShouldAutoPosition = true;
    [NonSerialized]
    public bool     UseDecimation;
    [NonSerialized]
    public float    MeshQuality = 0.5f;
    [NonSerialized]
    public string   LastFilePath = "";

    /// <summary>
    /// The loaded data that Replace reads from. It is owned here and disposed by Reset when it has
    /// been created.
    /// </summary>
    private BSR.Root<CreatureModV3> Root;

    [NonSerialized]
    public ContentGuid Id;

    [NonSerialized]
    public List<List<NGuid>> QuestionnaireAnswers;
    [NonSerialized]
    public List<NGuid> QuestionnaireManualTags;
    [NonSerialized]
    public List<NGuid> QuestionnaireExcludedTags;
    [NonSerialized]
    public List<NGuid> ContentFlags;

    [NonSerialized]
    public List<NGuid> Tags;
    [NonSerialized]
    public List<CustomTag> CustomTags;

    [NonSerialized]
    public float Height;

    // we cache our source data so when the file is opened we can skip work
    [NonSerialized] public Mesh                OriginalMesh;
    [NonSerialized] public Texture2D           AlbedoTexture;
    [NonSerialized] public Texture2D           NormalTexture;
    [NonSerialized] public Texture2D           MetallicGlossTexture;

    /// <summary>
    /// Replace sets these to the same references as the current source assets, and Reset sets them
    /// back to null.
    /// </summary>
    [NonSerialized] public Mesh                LastOriginalMesh;
    [NonSerialized] public Texture2D           LastAlbedoTexture;
    [NonSerialized] public Texture2D           LastNormalTexture;
    [NonSerialized] public Texture2D           LastMetallicGlossTexture;
    
    [NonSerialized] public bool                LastUseDecimation;
    [NonSerialized] public float               LastMeshQuality; // we don't always recalculate mesh even if this changes
    [NonSerialized] public float               LastMeshPush;

    // Mesh after we do our editing, shading selection, etc
    [NonSerialized] public Mesh                OriginalTransformedMesh;
    [NonSerialized] public Mesh                WipMesh;
    [NonSerialized] public float               MeshPush;

    [NonSerialized] public Texture2D           ThumbnailTexture;
    [NonSerialized] public Texture2D           ScreenshotTexture;

    /// <summary>
    /// The thumbnail camera pose seen on the previous UpdateAndPhotoThumbnail call, used to tell
    /// whether the photo camera was following it.
    /// </summary>
    [NonSerialized] public RigidTransform      LastThumbnailTransform;

    [NonSerialized] public bool ScrubScaleCreatures;
    [NonSerialized] public float ScaleCreaturesPosition;

    [NonSerialized] public bool                RotateLowMesh;
    [NonSerialized] public Vector3             LowMeshRotation;

    [NonSerialized] public Material            BackdropMat;
    [NonSerialized] public PreviewRenderUtility PreviewRenderUtility;

    [NonSerialized] public Material            CreatureMaterialWithPaint;
    [NonSerialized] public Material            CreatureMaterialSansPaint;

    /// <summary>
    /// Guards EnsureInitialized so that it runs once, and lets Destroy skip Reset when the object
    /// was never set up.
    /// </summary>
    private bool _initialized;

    /// <summary>
    /// Picks the paint or no-paint creature material from the current UsePaint flag.
    /// </summary>
    public Material ActiveMaterial => UsePaint ? CreatureMaterialWithPaint : CreatureMaterialSansPaint;

    /// <summary>
    /// Records the scale helper's starting position and scale, then resets all fields and creates
    /// the materials and empty lists. The flag is set before Reset because Reset asserts it.
    /// </summary>
    public void EnsureInitialized()
    {
        if (_initialized)
            return;
        _initialized = true;
        
        ScaleHelperDefaultPosition = ScaleHelper.position;
        ScaleHelperDefaultScale = ScaleHelper.localScale;
        
        Reset();

        BackdropMat = new Material(Shader.Find("Standard")) { color = Color.red * 2 };
        
        CreatureMaterialWithPaint = new Material(Resources.Load<Shader>("Shaders/CreatureShader"));
        CreatureMaterialSansPaint = new Material(Resources.Load<Shader>("Shaders/CreatureShaderSansPaint"));
        
        ContentFlags = new List<NGuid>();
        Tags = new List<NGuid>();
        CustomTags = new List<CustomTag>();
    }

    /// <summary>
    /// Calls Reset only when initialized, since Reset asserts the flag. It then cleans up the
    /// preview utility and destroys this game object at once.
    /// </summary>
    public void Destroy()
    {
        if (_initialized)
        {
            Reset();
        }
        
        if (PreviewRenderUtility != null)
        {
            PreviewRenderUtility.Cleanup();
            PreviewRenderUtility = null;
        }

        DestroyImmediate(gameObject);
    }

    /// <summary>
    /// Loads a creature definition into the scene. Reset first disposes any previous root and
    /// clears state, so loading twice does not mix data from two files.
    /// </summary>
    public void Replace(BSR.Root<CreatureModV3> root, string path)
    {
        EnsureInitialized();
        
        Reset();
        
        Root = root;
        // def refers into the root's data rather than copying it. The root must stay alive while
        // it is read, and it does, because it stays in Root until the next Reset.
        ref var def = ref root.GetValue();
        
        this.Id = def.Id;
        this.DisplayName = def.Name.GetString();
        this.Description = def.Description.GetString();
        this.Height = def.Height;
        this.DefaultScale = CreatureModV3.DecodeScale(def.EncodedDefaultScale);
        this.ShouldAutoScale = true;
        this.ShouldAutoPosition = true;
        
        this.TorchTarget.position = def.TorchPosition;
        this.SpellTarget.position = def.SpellPosition;
        this.HitTarget.position = def.HitPosition;
        this.HeadTarget.position = def.HeadPosition;

        
        // The work-in-progress parent goes back to the origin with unit scale, so a loaded
        // creature starts from a clean placement.
        WipCreatureParent.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
        WipCreatureParent.localScale = Vector3.one;

        // An Invalid or unknown shading kind throws here. By then Root, Id, the name and the
        // target positions have already been assigned.
        this.UsePaint = def.Shading switch
        {
            CreatureModV3.ShaderKind.Invalid => throw new Exception("Invalid shading approach"),
            CreatureModV3.ShaderKind.StandardWithPaint => true,
            CreatureModV3.ShaderKind.StandardNoPaint => false,
            _ => throw new ArgumentOutOfRangeException()
        };

        ThumbnailTransform.SetPositionAndRotation(def.ThumbnailCapturePosition, def.ThumbnailCaptureRotation);
        ThumbnailTransform.localScale = Vector3.one;
        PhotoTransform.SetPositionAndRotation(def.PhotoCapturePosition, def.PhotoCaptureRotation);
        PhotoTransform.localScale = Vector3.one;

        // A Mesh is a reference type, so these three fields hold one shared instance until
        // something assigns a different mesh to one of them.
        this.OriginalTransformedMesh = WipMesh = OriginalMesh = def.Mesh.TakeView().UnMeshToMesh(Allocator.Persistent);
        this.AlbedoTexture = def.AlbedoTexture.TakeView().UnTexToTexture();
        this.NormalTexture = def.NormalTexture.TakeView().UnTexToTexture();
        this.MetallicGlossTexture = def.MetallicAoRoughnessTexture.TakeView().UnTexToTexture();
        this.ThumbnailTexture = def.ThumbnailTexture.TakeView().UnTexToTexture();

        this.ContentFlags = new List<NGuid>(def.TsContentFlags.ToArray());
        this.Tags = new List<NGuid>(def.TsTags.ToArray());

        this.CustomTags = new List<CustomTag>();
        // Each optional array is read only when valid. Otherwise its list stays empty.
        if (def.CustomTags.IsValid)
            for (int i = 0; i < def.CustomTags.Length; ++i)
                CustomTags.Add(new CustomTag(def.CustomTags.ElementRef(i).Text.GetString(), def.CustomTags.ElementRef(i).Language));

        this.QuestionnaireAnswers = new List<List<NGuid>>();
        if (def.QuestionnaireAnswers.IsValid)
            for (int i = 0; i < def.QuestionnaireAnswers.Length; ++i)
                QuestionnaireAnswers.Add(new List<NGuid>(def.QuestionnaireAnswers[i].ToArray()));
        this.QuestionnaireManualTags = new List<NGuid>();
        if (def.QuestionnaireManualTags.IsValid)
            for (int i = 0; i < def.QuestionnaireManualTags.Length; ++i)
                QuestionnaireManualTags.Add(def.QuestionnaireManualTags[i]);
        this.QuestionnaireExcludedTags = new List<NGuid>();
        if (def.QuestionnaireExcludedTags.IsValid)
            for (int i = 0; i < def.QuestionnaireExcludedTags.Length; ++i)
                QuestionnaireExcludedTags.Add(def.QuestionnaireExcludedTags[i]);

        // The cached source references are matched to what was just loaded.
        this.LastOriginalMesh = OriginalMesh;
        this.LastAlbedoTexture = AlbedoTexture;
        this.LastNormalTexture = NormalTexture;
        this.LastMetallicGlossTexture = MetallicGlossTexture;

        // This is the path Save offers by default, and HasChanged does not compare it.
        LastFilePath = path;
    }

    /// <summary>
    /// Returns every field to its default and disposes the held root. It sets the four attach
    /// targets to the origin with unit scale and replaces all lists with new empty ones.
    /// </summary>
    public void Reset()
    {
        BDebug.AssertHard(_initialized);
        
        if (Root.IsCreated)
        {
            Root.Dispose();
            Root = default;
        }
        
        this.UsePaint = true;
        this.Id = default;
        this.DisplayName = "";
        this.Description = "";

        TorchTarget.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
        SpellTarget.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
        HitTarget.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
        HeadTarget.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
        TorchTarget.localScale = Vector3.one;
        SpellTarget.localScale = Vector3.one;
        HitTarget.localScale = Vector3.one;
        HeadTarget.localScale = Vector3.one;
        
        this.Height = 0;
        this.DefaultScale = 1;
        this.ShouldAutoScale = true;
        this.ShouldAutoPosition = true;

        WipMesh = null;
        OriginalMesh = null;
        OriginalTransformedMesh = null;
        AlbedoTexture = null;
        NormalTexture = null;
        MetallicGlossTexture = null;
        
        ContentFlags = new List<NGuid>();
        Tags = new List<NGuid>();
        CustomTags = new List<CustomTag>();
        QuestionnaireAnswers = new List<List<NGuid>>();
        QuestionnaireManualTags = new List<NGuid>();
        QuestionnaireExcludedTags = new List<NGuid>();

        LastOriginalMesh = null;
        LastAlbedoTexture = null;
        LastNormalTexture = null;
        LastMetallicGlossTexture = null;

        ThumbnailTexture = null;
        // Both capture transforms start at the same pose, half a unit up and one unit forward,
        // turned 180 degrees to face back toward the origin.
        ThumbnailTransform.SetPositionAndRotation(new Vector3(0, 0.5f, 1), Quaternion.Euler(0, 180, 0));
        PhotoTransform.SetPositionAndRotation(new Vector3(0, 0.5f, 1), Quaternion.Euler(0, 180, 0));

        // The preview utility is created only when none exists, so repeated resets keep one
        // instance. Destroy cleans it up.
        PreviewRenderUtility ??= new PreviewRenderUtility();
    }

    /// <summary>
    /// When the thumbnail camera has moved since the last call, the photo camera follows it only if
    /// the photo camera sat exactly at the old thumbnail pose. A photo camera placed on its own
    /// stays where it is. Both images are then captured: 128x128 for the thumbnail and 1280x720 for
    /// the photo.
    /// </summary>
    public void UpdateAndPhotoThumbnail()
    {
        {
            var tx = new RigidTransform(ThumbnailTransform.rotation, ThumbnailTransform.position);
            // RigidTransform equality compares the float components exactly, so any tiny move
            // counts as a change.
            if (!tx.Equals(LastThumbnailTransform))
            {
                // we are moving the thumb cam and the photo cam was locked to the thumb cam
                if (LastThumbnailTransform.pos.Equals(PhotoTransform.position) &&
                    LastThumbnailTransform.rot.Equals(PhotoTransform.rotation))
                {
                    PhotoTransform.SetPositionAndRotation(ThumbnailTransform.position, ThumbnailTransform.rotation);
                }

                LastThumbnailTransform = tx;
            }
        }

        ThumbnailTexture = PhotoBooth.TakeSelfie(Stage, ThumbnailTransform, new int2(128, 128));
        ScreenshotTexture = PhotoBooth.TakeSelfie(Stage, PhotoTransform, new int2(1280, 720));
    }
    
    /// <summary>
    /// The public overload uses this object's DefaultHeight.
    /// </summary>
    public Mesh ApplyInitialTransform(Mesh srcMesh, bool shouldScale, bool shouldPosition)
    {
        return ApplyInitialTransform(srcMesh, DefaultHeight, shouldScale, shouldPosition);
    }

    /// <summary>
    /// Returns a new mesh, and srcMesh is left unchanged. With positioning, the base centre of the
    /// bounds goes to the origin; with scaling, the height becomes defaultHeight. Example: bounds
    /// from (-1,1,-1) to (1,5,1) give height 4 and base centre (0,1,0). The scale is 2/4 = 0.5 and
    /// the translation is (0,-0.5,0), so y=1 maps to 0 and y=5 maps to 2.
    /// </summary>
    private static Mesh ApplyInitialTransform(Mesh srcMesh, float defaultHeight, bool shouldScale, bool shouldPosition)
    {
        var bounds = srcMesh.bounds;
        var min = bounds.min;
        var max = bounds.max;
        var height = max.y - min.y;

        Vector3 center =
            shouldPosition ? new Vector3(bounds.center.x, bounds.min.y, bounds.center.z) : Vector3.zero;
        float scale = shouldScale ? defaultHeight / height : 1;

        // TRS scales first and then translates, which is why the offset is the centre multiplied
        // by the scale.
        var transformMatrix =
            Matrix4x4.TRS(-center * scale, Quaternion.identity, new Vector3(scale, scale, scale));

        var mesh = new Mesh();
        int subMeshCount = srcMesh.subMeshCount;
        // One combine entry per submesh, all taken from the same source and sharing one matrix.
        // CombineMeshes merges them into a single submesh by default.
        var combineInstances = new CombineInstance[subMeshCount];
        for(int i = 0; i < subMeshCount; ++i)
        {
            combineInstances[i] = new CombineInstance
            {
                lightmapScaleOffset = default,
                mesh = srcMesh,
                realtimeLightmapScaleOffset = default,
                subMeshIndex = i,
                transform = transformMatrix,
            };
        }

        mesh.CombineMeshes(combineInstances);

        return mesh;
    }
    
    /// <summary>
    /// Lists match when their counts are equal and each element of a appears somewhere in b, so
    /// order is ignored. Example: [A,B] matches [B,A]. With duplicates, [A,A] also matches [A,B].
    /// </summary>
    bool CompareList<T>(List<T> a, List<T> b)
    {
        if (a.Count != b.Count)
            return false;
        int minCount = Math.Min(a.Count, b.Count);
        for (int i = 0; i < minCount; ++i)
        {
            if (!b.Contains(a[i]))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Compares world position and rotation but local scale. Unity's Vector3 and Quaternion
    /// equality operators allow for very small floating-point differences.
    /// </summary>
    bool CompareTransform(Transform a, Transform b)
    {
        if (a.position != b.position)
            return false;
        if (a.rotation != b.rotation)
            return false;
        if (a.localScale != b.localScale)
            return false;

        return true;
    }
    
    /// <summary>
    /// Returns true on the first difference it finds. A null other always counts as changed.
    /// </summary>
    public bool HasChanged(CreatureModSceneTools other)
    {
        if (other == null)
            return true;
        
        if (Id != other.Id)
            return true;
        if (DisplayName != other.DisplayName)
            return true;
        if (Description != other.Description)
            return true;
        if (!CompareList(ContentFlags, other.ContentFlags))
            return true;
        if (!CompareList(Tags, other.Tags))
            return true;
        if (!CompareList(QuestionnaireManualTags, other.QuestionnaireManualTags))
            return true;
        if (!CompareList(QuestionnaireExcludedTags, other.QuestionnaireExcludedTags))
            return true;
        if (!CompareList(CustomTags, other.CustomTags))
            return true;
        if (Height != other.Height)
            return true;
        if (DefaultScale != other.DefaultScale)
            return true;
        if (UseDecimation != other.UseDecimation)
            return true;
        // LastFilePath should not be an element of equality here.  It is used purely to determine what path Save should default to, 
        //   and is of no relevance to the actual creature mod.
        if (UseDecimation)
        { 
            if (MeshQuality != other.MeshQuality || MeshPush != other.MeshPush)
                return true;
        }
        // The mesh is compared by reference, while the textures are compared by content hash. The
        // null-conditional operators let a missing texture on both sides count as equal.
        if (OriginalMesh != other.OriginalMesh)
            return true;
        // This side reads the first child of WipCreatureParent. In an object made by Copy,
        // WipCreatureParent is already the duplicate of that child, so the two line up.
        if (!CompareTransform(WipCreatureParent.GetChild(0), other.WipCreatureParent))
            return true;
        if (AlbedoTexture?.imageContentsHash != other.AlbedoTexture?.imageContentsHash)
            return true;
        if (NormalTexture?.imageContentsHash != other.NormalTexture?.imageContentsHash)
            return true;
        if (MetallicGlossTexture?.imageContentsHash != other.MetallicGlossTexture?.imageContentsHash)
            return true;

        if (UsePaint != other.UsePaint)
            return true;

        if (!CompareTransform(ThumbnailTransform, other.ThumbnailTransform))
            return true;
        if (!CompareTransform(PhotoTransform, other.PhotoTransform))
            return true;
        
        if (!CompareTransform(TorchTarget, other.TorchTarget))
            return true;
        if (!CompareTransform(SpellTarget, other.SpellTarget))
            return true;
        if (!CompareTransform(HitTarget, other.HitTarget))
            return true;
        if (!CompareTransform(HeadTarget, other.HeadTarget))
            return true;
        
        return false;
    }

    /// <summary>
    /// Creates an empty object under parent with the same world pose as the source and with the
    /// source's local scale.
    /// </summary>
    Transform CopyTransform(GameObject parent, Transform transform)
    {
        var obj = new GameObject();
        obj.transform.parent = parent.transform;
        var dst = obj.transform;
        dst.SetPositionAndRotation(transform.position, transform.rotation);
        dst.localScale = transform.localScale;

        return dst;
    }
    
    /// <summary>
    /// Empties the shared CompareContainer object, or creates it if it is missing. Only the newest
    /// copy's transform duplicates live there, and transforms held by earlier copies are destroyed.
    /// The cleanup loop stops after about a hundred children and logs an error.
    /// </summary>
    public CreatureModSceneTools Copy()
    {
        
        const string parentObjName = "CompareContainer";
        var parentObject = GameObject.Find(parentObjName);
        if (parentObject != null)
        {
            int a = 0;
            while (parentObject.transform.childCount > 0)
            {
                DestroyImmediate(parentObject.transform.GetChild(0).gameObject);
                if (a > 100)
                {
                    UnityEngine.Debug.LogError("uh oh, seems we got stuck in an endless loop when cleaning up compare objects");
                    break;
                }
                a++;
            }
        }
        else
        {
            parentObject = new GameObject(parentObjName);
        }
        
        // A shallow clone, so meshes, textures, materials and the questionnaire answers stay shared
        // with the live object. Only the lists and transforms below are duplicated.
        var tools = (CreatureModSceneTools)this.MemberwiseClone();
        tools.ContentFlags = new List<NGuid>(this.ContentFlags);
        tools.QuestionnaireManualTags = new List<NGuid>(this.QuestionnaireManualTags);
        tools.QuestionnaireExcludedTags = new List<NGuid>(this.QuestionnaireExcludedTags);
        tools.Tags = new List<NGuid>(this.Tags);
        tools.CustomTags = new List<CustomTag>(this.CustomTags);
        // Duplicates the creature under WipCreatureParent rather than the parent itself, which
        // matches what HasChanged compares.
        tools.WipCreatureParent = CopyTransform(parentObject, WipCreatureParent.GetChild(0));
        tools.ThumbnailTransform = CopyTransform(parentObject, ThumbnailTransform);
        tools.PhotoTransform = CopyTransform(parentObject, PhotoTransform);
        
        tools.TorchTarget = CopyTransform(parentObject, TorchTarget);
        tools.SpellTarget = CopyTransform(parentObject, SpellTarget);
        tools.HitTarget = CopyTransform(parentObject, HitTarget);
        tools.HeadTarget = CopyTransform(parentObject, HeadTarget);
        return tools;
    }
}
