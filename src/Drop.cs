/*
 * Spawns a sprite that plays a sound when created and plays a pitched hit sound the first time it
 * touches a collider tagged "Shape". It bursts into particles textured with its own sprite once
 * its position lies inside the collider of the object named "Shape". Update, FixedUpdate,
 * LateUpdate and OnCollisionStay2D all test that overlap and call Explode, which guards itself so
 * the burst is scheduled only once. Update also destroys the drop when it is no longer visible
 * from the main camera, and puts its rigidbody to sleep or wakes it to follow Game.Paused.
 */
using System;
using UnityEngine;

public class Drop : MonoBehaviour
{
    public AudioClip SpawnFX;
    public AudioClip ExplosionFX;

    public GameObject Particles;
    public GameObject CollisionParticles;

    private Renderer _renderer;
    private Rigidbody2D _body;

    /// <summary>
    /// Set by OnDestroy so that Explode's delayed callback skips a drop already removed during the
    /// wait, for example after leaving the screen.
    /// </summary>
    private Boolean _destroyed;
    private Boolean _hit;
    private Boolean _exploded;

    void Start()
    {
        _renderer = GetComponent<Renderer>();
        _body = GetComponent<Rigidbody2D>();

        LeanAudio.play(SpawnFX, Vector3.zero, Settings.Instance.SFXVolume);
    }

    public void Explode()
    {
        // Overlap is reported every frame from several callbacks, so this flag lets only the first
        // call schedule a burst.
        if (_exploded) return;
        _exploded = true;

        // The delay is a random value from 0 to 0.5 seconds, so drops entering the shape together
        // burst at staggered times.
        LeanTween.delayedCall(UnityEngine.Random.value * 0.5f, () =>
        {
            if (!_destroyed && gameObject != null && gameObject.activeInHierarchy)
            {
                var particles = Instantiate(Particles);
                particles.transform.position = transform.position;
                particles.GetComponent<ParticleSystemRenderer>().material.mainTexture = GetComponent<SpriteRenderer>().sprite.texture;
                // Kept alive for the system's duration plus its particles' start lifetime, so the
                // last particles can finish before removal.
                Destroy(particles, particles.GetComponent<ParticleSystem>().duration + particles.GetComponent<ParticleSystem>().startLifetime);

                LeanAudio.play(ExplosionFX, Vector3.zero, Settings.Instance.SFXVolume * 0.5f);

                Destroy(gameObject);
            }
        });
    }

    void OnDestroy()
    {
        _destroyed = true;
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // _hit limits the particles and sound to the first contact with a Shape; later contacts
        // play nothing.
        if (!_hit && collision.collider.tag.Equals("Shape"))
        {
            var particles = Instantiate(CollisionParticles);
            particles.transform.position = transform.position;
            particles.GetComponent<ParticleSystem>().startColor = GetComponent<SpriteRenderer>().color;
            Destroy(particles, particles.GetComponent<ParticleSystem>().duration + particles.GetComponent<ParticleSystem>().startLifetime);

            _hit = true;

            GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(1.0f, 1.1f);
            GetComponent<AudioSource>().volume = Settings.Instance.SFXVolume;
            GetComponent<AudioSource>().Play();
        }
    }

    void OnCollisionStay2D(Collision2D collision)
    {
        if (collision.collider.OverlapPoint(transform.position) && collision.collider.tag.Equals("Shape"))
        {
            Explode();
        }
    }

    void OnCollisionExit2D(Collision2D collision)
    {

    }

    void Update()
    {
        // Destroy takes effect at the end of the frame, so the checks below still run this frame.
        if (!_renderer.IsVisibleFrom(Camera.main))
        {
            Destroy(gameObject);
        }

        var collider = GameObject.Find("Shape").GetComponent<Collider2D>();

        if (collider.OverlapPoint(transform.position))
        {
            Explode();
        }

        // These two checks keep the rigidbody's sleep state matched to Game.Paused on every frame.
        if (Game.Paused && _body.IsAwake())
        {
            _body.Sleep();
        }

        if (!Game.Paused && !_body.IsAwake())
        {
            _body.WakeUp();
        }
    }

    void FixedUpdate()
    {
        var collider = GameObject.Find("Shape").GetComponent<Collider2D>();

        if (collider.OverlapPoint(transform.position))
        {
            Explode();
        }
    }

    void LateUpdate()
    {
        var collider = GameObject.Find("Shape").GetComponent<Collider2D>();

        if (collider.OverlapPoint(transform.position))
        {
            Explode();
        }
    }
}
