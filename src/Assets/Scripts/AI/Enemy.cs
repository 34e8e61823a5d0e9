/*
 * Drives a 2D ground enemy. Each frame Update decides whether it is chasing the player, pushes it
 * along the ground normal, and picks attacks that the Attack coroutine carries out after an
 * animation wind-up. CanSeePlayer sets a frame-count cooldown that keeps a chase going and alerts
 * nearby enemies. Damage calls Die once, and Die may fire a final attack before the component
 * removes itself. Save appends position, rotation, health, id and facing to the GameManager save
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One entry in an enemy's attack list. damage multiplies the Enemy's own damage. speed is the
/// melee wind-up in seconds or the projectile impulse. delayAmount is added to the current time to
/// hold back the next attack.
/// </summary>
[System.Serializable]
public class EnemyAttack
{
    public Enemy.AttackType type;
    public float delayAmount;
    public int damage;
    public float spread;
    public float speed;
    public GameObject prefab;
    public string name = "Attack";
}

[RequireComponent(typeof(HealthBar))]
[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(Animator))]
public class Enemy : MonoBehaviour
{
    Rigidbody2D rb;
    Animator anim;
    /// <summary>
    /// Used by index: 0 plays hurt and death clips, 1 gets a random pitch in Start and is stopped
    /// on death, and 2 plays footsteps, so at least three AudioSource components are needed.
    /// </summary>
    AudioSource[] audioSources;

    public bool loaded;

    [Header("Enemy Data")]
    public bool attackOnDeath;
    public int onDeathAttack;
    public Vector2 speed = new Vector2(5, 0);
    float speedMult = 1f;

    public int health = 50;
    public float FOV = 45f;
    public LayerMask coverMask;
    public float detectionRange;
    public Vector3 raycastOffset = new Vector3(0, 2f, 0f);

    public int id;
    bool dead;
    Vector3 direction;
    /// <summary>
    /// Frames left to keep chasing after losing sight: 500 on a sighting, 600 when alerted by
    /// another enemy. A negative value keeps the enemy idle while Update counts it up by one per
    /// frame toward zero.
    /// </summary>
    public int cooldown;
    public LayerMask ground;

    [Header("Attack Data")]
    public int damage;
    public GameObject bloodHitPrefab;
    public LayerMask layerMask;
    float attackDelay;
    public Transform shot;
    public EnemyAttack[] attacks;

    [Header("Sound Data")]
    public AudioClip deathSound;
    public AudioClip hurtSound;
    public AudioClip headShotSound;
    public AudioClip[] footstepSounds;

    EnemyData data = new EnemyData();

    public enum AttackType
    {
        Projectile = 0,
        Melee = 1,
        Area = 2,
        Slam = 3
    }

    private void Start()
    {
        // An enemy not flagged loaded destroys itself while GameManager is loading. Otherwise it
        // registers in GameManager.enemies and caches its components.
        if (!loaded && GameManager.control != null && GameManager.control.loading) Destroy(this.gameObject);
        else
        {
            speed *= Random.Range(0.8f, 1.2f);
            direction = Vector2.right * transform.localScale.x;
            GameManager.control.enemies.Add(this);
            audioSources = GetComponents<AudioSource>();
            rb = GetComponent<Rigidbody2D>();
            anim = GetComponent<Animator>();
            audioSources[1].pitch = Random.Range(0.5f, 1.5f);
            anim.SetFloat("Speed", Mathf.Abs(rb.velocity.x));
        }
    }

    public void Save()
    {
        data.posX = transform.position.x;
        data.posY = transform.position.y;
        data.posZ = transform.position.z;
        data.rotX = transform.rotation.x;
        data.rotY = transform.rotation.y;
        data.rotZ = transform.rotation.z;
        data.rotW = transform.rotation.w;
        data.health = health;
        data.id = id;
        data.dirX = direction.x;
        GameManager.control.saveData.enemies.Add(data);
    }
    private void Update()
    {
        if (Time.timeScale == 0) return;
        // AI runs only while the enemy is alive and cooldown is not negative.
        if (health > 0 && cooldown >= 0)
        {
            // CanSeePlayer runs first on every frame, so each successful sighting refreshes
            // cooldown even when the other conditions would already start a chase.
            if (CanSeePlayer() || cooldown > 0 || Vector2.Distance(transform.position, GameManager.control.player.transform.position) < 3f)
            {
                if (GameManager.control.player.transform.position.x > transform.position.x){
                    direction = Vector2.right;
                    transform.localScale = new Vector3(1f, 1f, 1f);
                }
                else
                {
                    direction = Vector2.left;
                    transform.localScale = new Vector3(-1f, 1f, 1f);
                }
                Vector2 currentVelocity = rb.velocity;
                if(Vector2.Distance(transform.position, GameManager.control.player.transform.position) > 2f)
                {
                    // A ranged shot needs 3 seconds past attackDelay and a Projectile pick. Any
                    // other pick does nothing this frame and is retried on the next frame.
                    if (attackDelay + 3f < Time.time)
                    {
                        EnemyAttack att = attacks[Random.Range(0, attacks.Length)];
                        if(att.type == AttackType.Projectile)
                        {
                            StartCoroutine(Attack(att));
                            attackDelay = Time.time + att.delayAmount;
                        }
                        
                    }
                    // With the enemy facing right (scale 1), speed.x 5 and speedMult 1, this gives
                    // -5, and the force below negates it to +5, toward the player. During an
                    // attack speedMult is -2, which gives +10 here and pushes away from the
                    // player.
                    currentVelocity.x = transform.localScale.x * -speed.x * speedMult;
                    currentVelocity.y = transform.localScale.y * -speed.y * speedMult;
                }
                else
                {
                    // The Array.Exists check guarantees that the list holds a Melee, Area or Slam
                    // entry, so the re-roll loop below always ends.
                    if (attackDelay < Time.time && System.Array.Exists(attacks, a => a.type != AttackType.Projectile))
                    {
                        EnemyAttack att = attacks[Random.Range(0, attacks.Length)];
                        while(att.type != AttackType.Melee && att.type != AttackType.Slam && att.type != AttackType.Area)
                        {
                            att = attacks[Random.Range(0, attacks.Length)];
                        }
                        Debug.Log(att.type);
                        StartCoroutine(Attack(att));
                        attackDelay = Time.time + att.delayAmount;
                    }
                }

                
                // Force is applied only on a Ground-tagged surface and is projected along it.
                // Within 2 units currentVelocity is still the body's own velocity, so the force
                // opposes its motion and slows it near the player.
                Vector3 normal;
                if (CheckCollisions(out normal))
                    rb.AddForce(Vector3.ProjectOnPlane(-currentVelocity, normal), ForceMode2D.Force);
            }
            anim.SetFloat("Speed", Mathf.Abs(rb.velocity.x));
            if (cooldown > 0)
            {
                cooldown--;
            }
        }
        else if (health > 0) cooldown++;
    }

    /// <summary>
    /// doAnim false skips the animation trigger and, for a Slam, its half-second wait. Damage is
    /// attack.damage times damage. The attack ends by restoring speedMult and, if the enemy has
    /// died, removing only this component.
    /// </summary>
    IEnumerator Attack(EnemyAttack attack, bool doAnim = true)
    {
        speedMult = -2f;
        if(attack.type == AttackType.Melee)
        {
            if(doAnim) anim.SetTrigger("Attack");
            yield return new WaitForSeconds(attack.speed);
            if (attack.prefab != null) Instantiate(attack.prefab, transform.position + raycastOffset, Quaternion.identity, transform);
            // A 2.5-unit ray runs from the eye point along the facing direction. Only a
            // Player-tagged first hit takes damage and gets a blood effect.
            RaycastHit2D ray = Physics2D.Raycast(transform.position + raycastOffset, direction, 2.5f, layerMask);
            if (ray.collider != null)
            {
                Debug.DrawLine(transform.position + raycastOffset, ray.point, Color.green, attack.delayAmount);

                if (ray.collider.tag == "Player")
                {
                    Debug.Log("Somthing has hit the player!");
                    ray.collider.GetComponent<Player2D>().Damage(attack.damage * damage);
                    Instantiate(bloodHitPrefab, ray.point, Quaternion.LookRotation(transform.TransformDirection(Vector3.forward), ray.normal));
                }
            }
            else Debug.DrawRay(transform.position + raycastOffset, direction, Color.red, attack.delayAmount);
        }
        else if(attack.type == AttackType.Projectile)
        {
            if (doAnim) anim.SetTrigger("Launch");
            yield return new WaitForSeconds(0.5f);
            GameObject bullet = Instantiate(attack.prefab, shot.position, Quaternion.identity);

            // A player 3 units right of and 3 units above the muzzle gives atan2(3, 3) = 45
            // degrees. The impulse below then follows the bullet's rotated local x axis.
            var angle = Mathf.Atan2(GameManager.control.player.transform.position.y - shot.transform.position.y, GameManager.control.player.transform.position.x - shot.transform.position.x);
            angle *= Mathf.Rad2Deg;
            bullet.transform.rotation = Quaternion.Euler(0, 0, angle);

            bullet.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(attack.speed, 0), ForceMode2D.Impulse);
            
            bullet.GetComponent<EnemyBullet>().damage = damage * attack.damage;
        }
        else if(attack.type == AttackType.Slam)
        {
            if(doAnim)
            {
                anim.SetTrigger("Slam");
                yield return new WaitForSeconds(0.5f);
            }

            RaycastHit2D rayDown = Physics2D.Raycast(transform.position, Vector2.down, 0.1f, layerMask);
            Vector3 normal = rayDown.normal;
            Instantiate(attack.prefab, transform.position, Quaternion.Euler(normal));
            // On flat ground (normal 0,1) the two 0.5-unit rays run up at 45 degrees on each side,
            // and a player crossed by both takes damage twice.
            RaycastHit2D[] hits = Physics2D.RaycastAll(transform.position, rayDown.normal + Vector2.right, 0.5f, layerMask);
            foreach (RaycastHit2D ray in hits)
            {
                if (ray.collider != null)
                {
                    if(ray.collider.tag == "Player")
                    {
                        ray.collider.GetComponent<Player2D>().Damage(attack.damage * damage);
                    }
                }
            }
            hits = Physics2D.RaycastAll(transform.position, rayDown.normal + Vector2.left, 0.5f, layerMask);
            foreach (RaycastHit2D ray in hits)
            {
                if (ray.collider != null)
                {
                    if (ray.collider.tag == "Player")
                    {
                        ray.collider.GetComponent<Player2D>().Damage(attack.damage * damage);
                    }
                }
            }
        }
            
        speedMult = 1f;
        Debug.Log("Enemy Attack");
        if (dead) Destroy(this);
    }


    /// <summary>
    /// Hurt sound and animation play on every hit, even after death. Die runs only once. The bar
    /// shows health/100, so 50 health displays as 0.5.
    /// </summary>
    public void Damage(int damageAmount)
    {
        PlaySound(hurtSound);
        anim.SetTrigger("Damage");
        health -= damageAmount;
        if (health <= 0)
        {
            if (!dead)
            {
                GetComponent<HealthBar>().healthDisplay = 0;
                Die();
            }
        }
        else
        {
            GetComponent<HealthBar>().healthDisplay = health * 0.01f;
        }
    }

    /// <summary>
    /// Cancels any running attack and disables colliders on this object and on its first child,
    /// which must exist. With attackOnDeath the unanimated final attack removes the component when
    /// it ends.
    /// </summary>
    void Die()
    {
        dead = true;
        PlaySound(deathSound);
        anim.SetTrigger("Die");
        audioSources[1].Stop();
        StopAllCoroutines();
        if (attackOnDeath)
            StartCoroutine(Attack(attacks[onDeathAttack], false));
        foreach (Collider2D collider in GetComponents<Collider2D>())
        {
            collider.enabled = false;
        }
        foreach (Collider2D collider in transform.GetChild(0).GetComponents<Collider2D>())
        {
            collider.enabled = false;
        }
        if (!attackOnDeath) Destroy(this);
    }

    /// <summary>
    /// Looks from position plus raycastOffset to 0.8 units above the player's pivot. The player
    /// must lie within half the FOV of the facing direction, which is 22.5 degrees for the default
    /// 45, and must be the first coverMask collider within detectionRange.
    /// </summary>
    bool CanSeePlayer()
    {
        Vector3 vectorToTarget = GameManager.control.player.transform.position + new Vector3(0, 0.8f) - (transform.position + raycastOffset);
        if (Vector3.Angle(vectorToTarget, direction) <= FOV * 0.5f)
        {
            RaycastHit2D ray = Physics2D.Raycast(transform.position + raycastOffset, vectorToTarget, detectionRange, coverMask);
            if (ray.collider != null)
            {
                Debug.DrawLine(transform.position + raycastOffset, ray.point, Color.green);

                if (ray.transform.CompareTag("Player"))
                {
                    // Alerts every Enemy within 10 units of a point 2 units up, this one included.
                    // This one's own value is then overwritten with 500.
                    foreach(Collider2D enemy in Physics2D.OverlapCircleAll(transform.position + new Vector3(0, 2), 10))
                    {
                        if (enemy.GetComponent<Enemy>() != null)
                        {
                            enemy.GetComponent<Enemy>().cooldown = 600;
                        }
                    }
                    cooldown = 500;
                    return true;
                }
            }
            else
            {
                Debug.DrawRay(transform.position + raycastOffset, vectorToTarget, Color.red);
            }
        }
        return false;
    }

    /// <summary>
    /// Casts down 0.1, then left 0.5, then right 0.5. The first cast that hits anything decides the
    /// result, and it is true only if that collider is tagged Ground. normal stays up when nothing
    /// is hit.
    /// </summary>
    bool CheckCollisions(out Vector3 normal)
    {
        RaycastHit2D hit = Physics2D.CircleCast(this.transform.position, 0.1f, Vector2.down, 0.1f, ground);
        if (hit.collider != null)
        {
            normal = hit.normal;
            Debug.DrawLine(transform.position, hit.point);
            if (hit.collider.tag == "Ground")
            {
                return true;
            }
            return false;
        }

        hit = Physics2D.CircleCast(this.transform.position, 0.2f, Vector2.left, 0.5f, ground);
        if (hit.collider != null)
        {
            normal = hit.normal;
            Debug.DrawLine(transform.position, hit.point);
            if (hit.collider.tag == "Ground")
            {
                return true;
            }
            return false;
        }

        hit = Physics2D.CircleCast(this.transform.position, 0.2f, Vector2.right, 0.5f, ground);
        if (hit.collider != null)
        {
            normal = hit.normal;
            Debug.DrawLine(transform.position, hit.point);
            if (hit.collider.tag == "Ground")
            {
                return true;
            }
            return false;
        }
        normal = Vector2.up;
        return false;
    }

    public void PlaySound(AudioClip sound)
    {
        audioSources[0].pitch = Random.Range(0.8f, 1.2f);
        audioSources[0].clip = sound;
        audioSources[0].Play();
    }
    /// <summary>
    /// SoundManager's index picks the default clip. A FootstepSoundOverride on the surface within
    /// 0.5 units below replaces it, and both values index footstepSounds.
    /// </summary>
    public void FootStep()
    {
        audioSources[2].pitch = Random.Range(0.85f, 1.15f);
        audioSources[2].clip = footstepSounds[SoundManager.sound.soundIndex];
        RaycastHit2D ray = Physics2D.Raycast(transform.position, Vector2.down, 0.5f, layerMask);
        if (ray.collider != null)
        {
            if(ray.collider.GetComponent<FootstepSoundOverride>() != null)
            {
                audioSources[2].clip = footstepSounds[ray.collider.GetComponent<FootstepSoundOverride>().id];
            }
        }
        audioSources[2].Play();
    }
    /// <summary>
    /// A door hit at more than 0.5 relative speed opens through the enemy path, which skips the key
    /// checks.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.GetComponent<Door>() != null)
        {
            if (collision.relativeVelocity.magnitude > 0.5)
            {
                Door door = collision.collider.GetComponent<Door>();
                door.Open(true);
            }
        }
    }
}
