using System.Collections.Generic;
using UnityEngine;

public class GestureTracker : MonoBehaviour
{
	public GestureTracker()
	{
		GestureTracker.instance = this;
	}

	public void GestureChainComplete(GestureChain gesture_chain)
	{
		string text = this.GenerateKey(gesture_chain);
		if (this.unique_chains.ContainsKey(text))
		{
			this.unique_chains[text]++;
			return;
		}
		this.unique_chains[text] = 1;
	}

	private string GenerateKey(GestureChain gesture_chain)
	{
		string text = string.Empty;
		int count = gesture_chain.chain.Count;
		for (int i = 0; i < count; i++)
		{
			text += (char)(97 + (ushort)gesture_chain[i].gesture);
		}
		return text;
	}

	public int GetNumUniqueChains(int min_length = 0)
	{
		int num = 0;
		foreach (KeyValuePair<string, int> keyValuePair in this.unique_chains)
		{
			if (keyValuePair.Key.Length >= min_length)
			{
				num++;
			}
		}
		return num;
	}

	public static GestureTracker instance;

	private Dictionary<string, int> unique_chains = new Dictionary<string, int>();
}
