/*
 * A pickup that bobs and spins until collected, then shrinks toward collectTo as a child of the
 * player. Start runs its setup once, using the init flag, and gives each instance a random
 * optTimer offset so glow rescaling is staggered. Update rotates the glow and icon every frame. It
 * rescales the glow only once 0.04 s have passed and the frame's shared
 * DeltaTime.spriteUpdateCount is still below maxParticleUpdateCount; each instance that does this
 * work raises the count. Collect reparents the pickup to the player and activates the power-up.
 * Update then counts mLife down, plays particles and a sound once at 60 % of life, and disables
 * the object when life runs out.
 */
using UnityEngine;

public class Powerup : Collectable
{
    public Transform glow;
    public Transform powup;

    public PowerupType type;

    float optTimer;
    bool resetOptTimer;

    protected void Start()
    {
        if (!init)
        {
            init = true;

            // A random start between 0 and 0.04 s spreads the rescale frames across instances.
            optTimer = Random.Range(0f, 0.04f);

            originalPosition = this.transform.localPosition;
            collectTo = new Vector3(0, 0.498f, 0);
        }
    }

    void Update()
    {
        mEffect += DeltaTime.time;

        optTimer += DeltaTime.time;

        // Spins the glow at 90 degrees per second.
        glow.localRotation = Quaternion.Euler(new Vector3(0, 0, mEffect * 90));

        // The rescale is skipped when the 0.04 s interval has not passed or the frame's update
        // budget is spent.
        if(optTimer >= 0.04f && DeltaTime.spriteUpdateCount < DeltaTime.maxParticleUpdateCount)
        {
            resetOptTimer = true;

            // Scale pulses between 0.75 and 1.25.
            float sinus = 1 + Mathf.Sin(mEffect * Mathf.PI) * 0.25f;
            
            glow.localScale = new Vector3(sinus, sinus, sinus);
        }

        // The icon rocks between −20 and +20 degrees.
        powup.localRotation = Quaternion.Euler(new Vector3(0, 0, Mathf.Sin(mEffect * 2) * 20));

        if (mCollected)
        {
            mLife -= DeltaTime.time;

            // mShowParticles makes the effect and sound play only once.
            if (mLife < originalLife * 0.6f && mShowParticles)
            {
                mShowParticles = false;

                if(type == PowerupType.DOUBLEJUMP)
                {
                    ParticleManager.Sparkle.MediumEffect(this.transform.position);
                }
                else
                {
                    ParticleManager.Sparkle.PowerupEffect(this.transform.position);
                }

                SoundManager.Ptr().Icecream3Sound();
            }

            if (mLife < 0f)
            {
                // Detached before disabling, so it stops following the player.
                this.transform.parent = null;
                this.gameObject.SetActive(false);
            }

            this.transform.localPosition = MyMath.Vector3LerpFast(transform.localPosition, collectTo, DeltaTime.time * 5);

            resetOptTimer = true;

            // mLife of 0.35 gives scale 1 and 0 gives 0; for example, 0.175 gives sin(π/4) ≈ 0.71.
            float sinus = Mathf.Sin(mLife/0.35f * Mathf.PI * 0.5f);
            this.transform.localScale = new Vector3(sinus, sinus, sinus);
        }
        else
        {
            // Bobs ±0.133 around the position recorded in Start.
            this.transform.localPosition = new Vector3(originalPosition.x, originalPosition.y + Mathf.Sin(mEffect * 3f) * 0.133f, originalPosition.z);
        }

        // The shared counter rises once per frame this instance did optional work, and the timer
        // restarts.
        if (resetOptTimer)
        {
            DeltaTime.spriteUpdateCount++;

            resetOptTimer = false;
            optTimer = 0f;
        }
    }

    public override void Collect(Transform playerTransform)
    {
        mCollected = true;
        // Reparenting makes collectTo an offset from the player.
        this.transform.parent = playerTransform;

        Player.shared.ActivatePowerup(type);
    }
}
