/*
 * Pairs a count with a list of ItemLabel objects, each reached through get and set methods. The
 * constructor starts the list empty, and nothing ties the count to the list's length.
 */
using System.Collections.Generic;

namespace App.Metrics;

public class ItemBatch
{
	private int count;

	private List<ItemLabel> items;

	public int GetCount()
	{
		return count;
	}

	public void SetCount(int value)
	{
		count = value;
	}

	public List<ItemLabel> GetItems()
	{
		return items;
	}

	public void SetItems(List<ItemLabel> value)
	{
		items = value;
	}

	public ItemBatch()
	{
		SetItems(new List<ItemLabel>());
	}
}
