using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This the enemy contoller for the assassin
/// </summary>
public class EnemyController : MonoBehaviour
{
    /// <summary>
    /// The shuriken
    /// </summary>
    public GameObject Shuriken;
    /// <summary>
    /// If the stars should be launched
    /// </summary>
    public bool ActivateShurikens;
    /// <summary>
    /// The shurikens frequency
    /// </summary>
    public float ShurikensFrequency;
    /// <summary>
    /// The target to aim
    /// </summary>
    public GameObject Target;
    /// <summary>
    /// The red sprite
    /// </summary>
    public Sprite Red;
    /// <summary>
    /// The blue sprite
    /// </summary>
    public Sprite Blue;
    /// <summary>
    /// The color of the sprite
    /// </summary>
    public SpriteColor Color;
    /// <summary>
    /// The movement direction
    /// </summary>
    public Vector2 MovementDirection;
    /// <summary>
    /// The movement duration
    /// </summary>
    public float MovementDuration;
    /// <summary>
    /// The ease type
    /// </summary>
    public Ease EaseType;
    /// <summary>
    /// The delay
    /// </summary>
    public float Delay;
    /// <summary>
    /// if the enemy should return after movement
    /// </summary>
    public bool NoReturn;
    /// <summary>
    /// The player
    /// </summary>
    private GameObject _player;
    /// <summary>
    /// The ninja controller
    /// </summary>
    private NinjaController _ninjaController;
    /// <summary>
    /// If stars where shot or not
    /// </summary>
    private bool _shotShurikens;
    /// <summary>
    /// The sprite renderer
    /// </summary>
    private SpriteRenderer _spriteRenderer;
    /// <summary>
    /// The weapon sprite renderer
    /// </summary>
    private SpriteRenderer _weaponSpriteRenderer;
    /// <summary>
    /// The rigid body
    /// </summary>
    private Rigidbody2D _rigidBody;
    /// <summary>
    /// The collider
    /// </summary>
    private Collider2D _collider;

    /// <summary>
    /// If the object is dying
    /// </summary>
    private bool _dying;

    /// <summary>
    /// The copy
    /// </summary>
    private GameObject _copy;

    /// <summary>
    /// Awake this instance.
    /// </summary>
    // Use this for initialization
    private void Awake()
    {
        _dying = false;

        // StartCoroutine needs an active object, so an inactive enemy never starts shooting from
        // Awake.
        if (ActivateShurikens)
        {
            if(gameObject.activeSelf != false)
            {
                StartCoroutine(TimerToShotShurikens());
            }
        }
        else
        {
            // Without shurikens the flag stays false, so Update never fires.
            _shotShurikens = false;
        }

        _spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
        _rigidBody = gameObject.GetComponent<Rigidbody2D>();
        _collider = gameObject.GetComponent<Collider2D>();

        // The sprite is picked from Color only once, in Awake.
        switch(Color)
        {
            case SpriteColor.Red:
                {
                    _spriteRenderer.sprite = Red;
                    break;
                }
            case SpriteColor.Blue:
                {
                    _spriteRenderer.sprite = Blue;
                    break;
                }
        }

        // A Player-tagged object must exist, or GetComponent on null throws.
        _player = GameObject.FindGameObjectWithTag("Player");
        _ninjaController = _player.GetComponent<NinjaController>();

        // The offset is relative to the start position. With NoReturn it moves once; otherwise it
        // yoyos forever. Delay applies before the first move.
        if(MovementDirection != Vector2.zero)
        {
            if (NoReturn)
            {
                transform.DOMove(transform.position + new Vector3(MovementDirection.x, MovementDirection.y, 0f), MovementDuration).SetEase(EaseType).SetDelay(Delay);
            }
            else
            {
                transform.DOMove(transform.position + new Vector3(MovementDirection.x, MovementDirection.y, 0f), MovementDuration).SetLoops(-1, LoopType.Yoyo).SetEase(EaseType).SetDelay(Delay);
            }
        }
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    void Update()
    {
        if(_dying == false)
        {
            // _shotShurikens means ready to fire. While the ninja is not a valid target the flag
            // stays true, so the shot fires as soon as it becomes valid.
            if (_shotShurikens && _ninjaController.ValidTarget())
            {
                Vector3 screenPos = Camera.main.WorldToViewportPoint(transform.position);

                // Shots fire only within the viewport's vertical range plus a 10% margin, so y
                // must lie in (-0.1, 1.1). Off-screen, the timer still restarts, so the shot is
                // skipped rather than held.
                if (screenPos.y < 1.1f && screenPos.y > -0.1f)
                {
                    Vector3 targetPos;
                    if (Target == null)
                    {
                        targetPos = _player.transform.position;
                    }
                    else
                    {
                        targetPos = Target.transform.position;
                    }
                    Hashtable parameters = new Hashtable();
                    parameters.Add("position", transform.position);
                    // Normalized, so projectile speed does not depend on the distance to the
                    // target.
                    parameters.Add("direction", (targetPos - transform.position).normalized);
                    parameters.Add("enemyProjectile", true);

                    // The pool is keyed by the prefab's name.
                    PoolManager.Instance.Borrow(Shuriken.name, parameters);
                }

                if (gameObject.activeSelf != false)
                {
                    StartCoroutine(TimerToShotShurikens());
                }
            }
        }
    }

    /// <summary>
    /// Timers to shot shurikens.
    /// </summary>
    /// <returns></returns>
    private IEnumerator TimerToShotShurikens()
    {
        // Runs synchronously when the coroutine starts, so the next Update cannot start a second
        // timer.
        _shotShurikens = false;
        float baseFrequency = 2.0f;

        if (ShurikensFrequency > 0)
        {
            baseFrequency = ShurikensFrequency;
        }

        // Waits a random time between f and 2.5f. A zero or negative frequency uses 2, which gives
        // 2 to 5 s.
        yield return new WaitForSeconds(Random.Range(baseFrequency, baseFrequency * 2.5f));
        _shotShurikens = true;
    }

    /// <summary>
    /// Dies this instance.
    /// </summary>
    public void Die()
    {
        // _dying makes repeated Die calls do nothing.
        if (_dying == false)
        {
            if (GameManager.Instance.WatchAndLearn)
            {
                // In WatchAndLearn, a disabled copy is taken before any death changes are applied,
                // so it can come back later as a live enemy. Shurikens inside it are removed.
                _copy = Instantiate(gameObject) as GameObject;
                _copy.SetActive(false);

                ShurikenController[] copiedShurikens = _copy.GetComponentsInChildren<ShurikenController>();
                foreach (ShurikenController copiedShuriken in copiedShurikens)
                {
                    Destroy(copiedShuriken.gameObject);
                }
            }

            // Movement tweens are stopped so they do not fight the fall.
            transform.DOKill();

            FadeSpriteOutCamera fadeSpriteOut = GetComponent<FadeSpriteOutCamera>();
            if (fadeSpriteOut != null)
            {
                fadeSpriteOut.enabled = false;
            }

            // Alpha is reset to 1 so the 2 s fade starts from fully visible.
            _spriteRenderer.color = new Color(_spriteRenderer.color.r, _spriteRenderer.color.g, _spriteRenderer.color.b, 1f);
            _ninjaController.EnemyKilled();

            SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();

            foreach (SpriteRenderer sprite in sprites)
            {
                sprite.DOFade(0, 2);
            }

            // The body becomes dynamic and falls with a random spin of ±5. With its collider off
            // it passes through everything.
            _rigidBody.isKinematic = false;
            _rigidBody.gravityScale = 1;
            _collider.enabled = false;
            _rigidBody.AddTorque(UnityEngine.Random.Range(-5f, 5f), ForceMode2D.Impulse);

            _dying = true;

            KusarigamaController kusarigama = GetComponentInChildren<KusarigamaController>();
            if(kusarigama != null)
            {
                kusarigama.Disable();
            }

            // The cleanup coroutine needs an active object.
            if (gameObject.activeSelf != false)
            {
                StartCoroutine(DestroyItself(3.0f));
            }
        }
    }

    /// <summary>
    /// Destroys the itself.
    /// </summary>
    /// <param name="delay">The delay.</param>
    /// <returns></returns>
    private IEnumerator DestroyItself(float delay)
    {
        // In WatchAndLearn, waits until TimeToRefillDojo is reached, checking every frame, then
        // brings back the copy. Otherwise it waits the given delay.
        if (GameManager.Instance.WatchAndLearn)
        {
            yield return new WaitWhile(() => GameManager.Instance.TimeToRefillDojo > Time.time);

            if (_copy != null)
            {
                _copy.SetActive(true);
                // Deactivating the copy stopped the shooting timer its Awake started; Awake does
                // not run again, so the timer starts here.
                EnemyController copy = _copy.GetComponent<EnemyController>();
                if (copy.ActivateShurikens)
                {
                    copy.StartCoroutine(copy.TimerToShotShurikens());
                }
            }
        }
        else
        {
            yield return new WaitForSeconds(delay);
        }

        // The enemy is deactivated, not destroyed.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The sprite color
    /// </summary>
    public enum SpriteColor
    {
        Red,
        Blue
    }
}
