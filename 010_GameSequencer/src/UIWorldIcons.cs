/*
 * Scene singleton that owns a SpawnFactory of world icons, built once in Awake. Callers get an
 * icon through the static RentIcon.
 */
using UnityEngine;

public class UIWorldIcons : SingletonBehaviour<UIWorldIcons>
{
	protected override void Awake()
	{
		base.Awake();
		this._factory = new SpawnFactory<UIWorldIconItem>(this._prefab, this._active, 10, true, this._pool);
	}

	public static UIWorldIconItem RentIcon()
	{
		// Goes through Instance, so it depends on this component having run Awake first.
		return SingletonBehaviour<UIWorldIcons>.Instance._factory.HireItem(false);
	}

	[SerializeField]
	private UIWorldIconItem _prefab;

	[SerializeField]
	private Transform _pool;

	[SerializeField]
	private Transform _active;

	private SpawnFactory<UIWorldIconItem> _factory;
}
