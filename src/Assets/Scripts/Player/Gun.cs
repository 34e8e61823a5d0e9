/*
 * Serializable settings with no logic, describing how a gun fires, reloads and spreads its shots
 * and which prefabs and sounds it uses.
 */
using UnityEngine;

[System.Serializable]
public class Gun
{
    public enum GunType
    {
        SemiAutomatic,
        Automatic
    }

    public GunType type;
    public float delay;
    public int ammoPerClip;
    public bool reloadPerBullet;
    public float reloadTime;
    public int bulletAmount = 1;
    public float spread;
    public float spreadPerShot;
    public float bulletVelocity;
    public GameObject bulletPrefab, bulletCasingPrefab, clipPrefab;
    public AudioClip shotSound, noAmmoSound, startReloadSound, reloadSound, endReloadSound;
}
