/*
 * Pooled screen-space icon that follows a world point or a transform and fades out unless Show
 * keeps raising its alpha. When the alpha reaches 0, it returns itself to the factory.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWorldIconItem : FactoryItemBehaviour
{
	/// <summary>
	/// Call every frame to keep the icon visible. Show adds 8 per second and Update removes 4, so
	/// the alpha rises 4 per second, reaching 1 in 0.25 s. When the calls stop, it fades back to 0
	/// in 0.25 s.
	/// </summary>
	public void Show()
	{
		this._alpha += Time.deltaTime * 8f;
		this._alpha = Mathf.Clamp01(this._alpha);
	}

	public void SetIcon(Vector3 worldPosition, Texture2D texture)
	{
		this._worldPosition = worldPosition;
		this._image.texture = texture;
	}

	public void SetIcon(Transform t, Vector3 offset, Texture2D texture)
	{
		this._image.texture = texture;
		this._transform = t;
		this._offset = offset;
	}

	public void SetPosition(Vector3 worldPosition)
	{
		this._worldPosition = worldPosition;
	}

	public void SetSize(Vector2 size)
	{
		base.GetComponent<RectTransform>().SetSize(size);
	}

	protected override void OnReturnToFactory()
	{
		// Cleared so a reused icon falls back to _worldPosition instead of following the old
		// target.
		this._transform = null;
		base.transform.localRotation = Quaternion.identity;
		base.OnReturnToFactory();
	}

	private void Update()
	{
		if (this._alpha <= 0f)
		{
			base.ForceReturnToFactory();
			return;
		}
		// A set target transform plus the offset wins over the fixed world position. Either point
		// is projected through Camera.main.
		base.transform.position = ((this._transform == null) ? RectTransformUtility.WorldToScreenPoint(Camera.main, this._worldPosition) : RectTransformUtility.WorldToScreenPoint(Camera.main, this._transform.position + this._offset));
		this._alpha -= Time.deltaTime * 4f;
		this._alpha = Mathf.Clamp01(this._alpha);
		this._image.color = new Color(1f, 1f, 1f, this._alpha);
		this._image.SetAllDirty();
	}

	[SerializeField]
	private RawImage _image;

	private Vector3 _worldPosition;

	private Transform _transform;

	private Vector3 _offset;

	private float _alpha;
}
