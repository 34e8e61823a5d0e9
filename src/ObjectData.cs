/*
 * Serializable pose record with id, index and an instantiated flag.
 */
using UnityEngine;

[System.Serializable]
public class ObjectData
{
    public int id;
    public int index;
    public float posX, posY, posZ;
    public float rotX, rotY, rotZ, rotW;
    public bool instantiated;
}
