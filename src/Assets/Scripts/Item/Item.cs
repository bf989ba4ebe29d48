using System.Collections.Generic;
using UnityEngine;

// Базовый класс предметов и снарядов (гранаты, пули, ракеты...)
public abstract class Item : MonoBehaviour
{
	// Все живые предметы уровня (LevelManager.Restart уничтожает их)
	public static List<Item> all_items = new List<Item>();

	public abstract void OnAwake(); // Событие для OnAwake
	public abstract byte[] SetupState {
		get;
		set;
	}
	public abstract void Destroy(); // Уничтожение объекта

	public void Awake()
	{
		all_items.Add(this);
		this.OnAwake();
	}

	public void OnDestroy()
	{
		all_items.Remove(this);
		Destroy();
	}
}
