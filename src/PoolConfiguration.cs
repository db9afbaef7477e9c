/*
 * Asset listing the Pool entries that PoolManager builds its queues from.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class PoolConfiguration : SingletonScriptableObject<PoolConfiguration>
{
	public List<Pool> Pools;
}
