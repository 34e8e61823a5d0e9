/*
 * Drives the player from raw input each frame: holding down selects crawlSpeed, and the result
 * replaces only the Rigidbody2D's x velocity, so gravity keeps y. Moving flips the x scale to face
 * that way, and standing still keeps the last facing. Stride sums the distance moved and calls
 * Player2D.FootStep when it reaches 1.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class CharacterController2D : MonoBehaviour
{
    public float speed = 5f;
    public float crawlSpeed = 2f;
    public bool crawling;

    Rigidbody2D rb;
    Animator anim;
    float stride;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        anim = GetComponent<Animator>();
    }

    private void Update()
    {
        crawling = Input.GetAxisRaw("Vertical") < 0;
        float move = Input.GetAxisRaw("Horizontal") * (crawling ? crawlSpeed : speed);
        rb.velocity = new Vector2(move, rb.velocity.y);
        if (move != 0)
            transform.localScale = new Vector3(move > 0 ? 1 : -1, transform.localScale.y, transform.localScale.z);
        anim.SetFloat("Speed", Mathf.Abs(move));
        anim.SetBool("Crawling", crawling);

        stride += Mathf.Abs(move) * Time.deltaTime;
        if (stride >= 1)
        {
            // At speed 5 and 60 frames a second, stride gains about 0.083 per frame, so a step
            // comes every 12 frames; resetting to 0 drops any excess.
            stride = 0;
            GetComponent<Player2D>().FootStep();
        }
    }
}
