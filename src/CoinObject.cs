/*
 * Handles one collectable coin in a level section. When the truck's collider touches it, the coin
 * is marked collected, its model is hidden, a pitched sound and pickup particles play, and the
 * level totals and currency are credited. When the truck's shell touches it instead, a magnet
 * coroutine pulls it in until the collider touches it and collects it. Whoever creates the coin
 * sets its value, currency, colour, icon and level-section record through the write-only
 * properties, then calls ResetCoin to show the matching model and apply the colour.
 */
using System;
using System.Collections;
using UnityEngine;

public class CoinObject : MonoBehaviour 
{
    [SerializeField] //Filled out by script when creating new coin section
    private Material m_truckIconMaterial;
    public Texture2D m_iconTexture;
    public GameObject[] m_coinPrefabs;

    private Rigidbody2D m_rigidbody;
    private LevelSection.Coin m_coin;
    /// <summary>
    /// Value is 1-based and indexes m_coinPrefabs, m_pitches and Game.CoinValues at m_value - 1, so
    /// it must lie between 1 and the length of the shortest of those arrays; with three pitches
    /// that is 1 to 3.
    /// </summary>
    private int m_value = 1;
    private float[] m_pitches = new float[] { 1.0f, 1.059463f, 1.122462f };
    private ParticleSystem m_pickupParticles;
    private Vector2 m_iconTextureOffset;
    private Vector2 m_iconTextureScale;
    public Color m_colour = Color.black;
    private string m_currencyName;
    private AudioSource m_audio;
    /// <summary>
    /// Magnet speed in units per second starts at 5 and grows by 40 each second, so after half a
    /// second it is about 25.
    /// </summary>
    private const float k_magnetStartSpeed = 5.0f;
    private const float k_magnetAcceleration = 40.0f;

    private void Awake()
    {
        // A kinematic body lets the coin take part in trigger contacts without physics moving it.
        m_rigidbody = gameObject.AddComponent<Rigidbody2D>();
        m_rigidbody.isKinematic = true;

        m_audio = GetComponent<AudioSource>();

        var pickupEffect = ResourceManager.LoadResource<GameObject>("CoinPickupEffect");
        if (pickupEffect)
        {
            // One effect is instantiated per coin and kept hidden until a pickup.
            var pickupEffectInstance = Instantiate(pickupEffect, this.transform.position, this.transform.rotation);
            if (pickupEffectInstance)
            {
                m_pickupParticles = pickupEffectInstance.GetComponent<ParticleSystem>();

            }
            pickupEffectInstance.SetActive(false);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // A coin that is already collected ignores any further contact, so it pays out once.
        if (m_coin.m_collected)
        {
            return;
        }
        if (other.CompareTag("TruckShell") && Game.Player.MagnetAvailable && Game.Player.LastValidSelectedTruck.HasCoinMagnet)
        {
            // It is started by name so that the StopCoroutine call below can end it when the coin
            // is collected.
            StartCoroutine("MoveToTruck");
            return;
        }
        else if (!other.CompareTag("TruckCollider"))
        {
            return;
        }

        StopCoroutine("MoveToTruck");

        m_coin.m_collected = true;

        m_coinPrefabs[m_value - 1].SetActive(false);
        m_audio.pitch = m_pitches[m_value - 1];
        m_audio.Play();

        // The burst faces along the truck's velocity, and its start speed scales with that speed.
        PlayPickupParticles(other.attachedRigidbody.velocity, other.attachedRigidbody.velocity.magnitude);

        if (Game.Exists)
        {
            int value = Game.CoinValues[m_value - 1];
            Level level = Game.Level;
            // The level totals count every coin, but the balance below is only credited while the
            // truck can still be upgraded.
            if (m_currencyName == "Premium")
            {
                level.PremiumCurrencyCollected += value;
            }
            else
            {
                level.NormalCurrencyCollected += value;
            }

            Player player = Game.Player;
            Truck truck = player.LoadedTruck;

            if (!truck.IsAtMaxUpgrades)
            {
                Game.Currency.AddToBalance(new Currency.Amount(m_currencyName, value));
                if (truck.TruckController)
                {
                    truck.TruckController.OnTriggerCoin();
                }
            }

            EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.CoinPickup);
            EventRouter.Global.RouteEvent(FeedbackEventCode.CoinPickup);
        }
    }

    /// <summary>
    /// The coin magnet: the coin flies to the truck, faster and faster, until the truck's collider
    /// collects it.
    /// </summary>
    private IEnumerator MoveToTruck()
    {
        float speed = k_magnetStartSpeed;
        // The loop ends once the collider contact has set m_collected, and it stops early if the
        // truck has no controller.
        while (!m_coin.m_collected)
        {
            TruckController controller = Game.Player.LoadedTruck.TruckController;
            if (controller == null)
            {
                yield break;
            }
            Vector3 target = controller.TransformNear.position;
            speed += k_magnetAcceleration * Time.deltaTime;
            // Only x and y follow the target; the coin keeps its own depth.
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(target.x, target.y, transform.position.z), speed * Time.deltaTime);
            yield return null;
        }
    }

    private void PlayPickupParticles(Vector3 velocity, float velocityMagnitude)
    {
        if (!m_pickupParticles)
        {
            return;
        }

        m_pickupParticles.gameObject.SetActive(true);
        // Clearing first restarts the burst cleanly if an earlier one is still playing.
        m_pickupParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        m_pickupParticles.transform.position = transform.position;
        m_pickupParticles.transform.LookAt(transform.position + velocity);
        var p = m_pickupParticles.main;
        p.startSpeedMultiplier = velocityMagnitude;
        m_pickupParticles.Play(true);
    }

    public void ResetCoin()
    {
        //enable the correct prefab and disable the other

        for (int j = 0; j < m_coinPrefabs.Length; ++j)
        {
            m_coinPrefabs[j].SetActive(j == m_value - 1);
        }

        // Inactive children are included, so the models for the other values are tinted too. Each
        // read of r.material gives that renderer its own material instance.
        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>(true);

        foreach (MeshRenderer r in renderers)
        {
            if (r.material)
            {
                if (r.material.HasProperty("_Color"))
                {
                    Color colour = r.material.GetColor("_Color");
                    // Only the RGB channels come from m_colour; the material's alpha is kept.
                    r.material.SetColor("_Color", new Color(m_colour.r, m_colour.g, m_colour.b, colour.a));
                }
                
                if (m_iconTexture != null && r.gameObject.name.StartsWith("Icon"))
                {
                    r.material.mainTexture = m_iconTexture;
                }
            }
        }

        if (m_pickupParticles)
        {
            var renderer = m_pickupParticles.GetComponent<ParticleSystemRenderer>();
            if (renderer && renderer.material.HasProperty("_Color"))
            {
                Color colour = renderer.material.GetColor("_Color");
                renderer.material.SetColor("_Color", new Color(m_colour.r, m_colour.g, m_colour.b, colour.a));
            }

            // The tinted effect stays hidden until PlayPickupParticles turns it on.
            m_pickupParticles.gameObject.SetActive(false);
        }
    }

    public int Value
    {
        set { m_value = value; }
    }

    public string CurrencyName
    {
        set { m_currencyName = value; }
    }

    public Color Colour
    {
        set { m_colour = value; }
    }

    public Texture2D IconTexture
    {
        set { m_iconTexture = value; }
    }

    public Vector2 IconTextureOffset
    {
        set { m_iconTextureOffset = value; }
    }

    public Vector2 IconTextureScale
    {
        set { m_iconTextureScale = value; }
    }

    public LevelSection.Coin Coin
    {
        set { m_coin = value; }
    }
}
