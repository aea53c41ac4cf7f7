/*
 * Counts how often each distinct gesture chain is completed, keyed by one letter per gesture.
 */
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
		string key = this.GenerateKey(gesture_chain);
		if (this.unique_chains.ContainsKey(key))
		{
			this.unique_chains[key]++;
			return;
		}
		this.unique_chains[key] = 1;
	}

	private string GenerateKey(GestureChain gesture_chain)
	{
		string key = string.Empty;
		int count = gesture_chain.chain.Count;
		for (int i = 0; i < count; i++)
		{
			// Gesture value 0 maps to 'a', 1 to 'b' and so on, so values 0, 2, 1 give "acb", and
			// the key length equals the chain length.
			key += (char)(97 + (ushort)gesture_chain[i].gesture);
		}
		return key;
	}

	public int GetNumUniqueChains(int min_length = 0)
	{
		int count = 0;
		foreach (KeyValuePair<string, int> keyValuePair in this.unique_chains)
		{
			// The default 0 counts every chain, including an empty one.
			if (keyValuePair.Key.Length >= min_length)
			{
				count++;
			}
		}
		return count;
	}

	public static GestureTracker instance;

	private Dictionary<string, int> unique_chains = new Dictionary<string, int>();
}
