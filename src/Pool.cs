/*
 * Serializable inspector settings for one object pool and how it grows.
 */
using UnityEngine;
using System;

[Serializable]
public class Pool {
    public GameObject Prefab;
    public int InitialQuantity;
    public int IncreaseQuantity;
    public bool Shrink;
}
