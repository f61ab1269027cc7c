/*
 * Spawns short-lived visual effects around the player character and cleans them up. Most effects
 * are placed by offsets from the "Yuki" child transform found in Awake, so spawn methods need
 * Awake to have run first. Spawned objects are tracked in spfx_list; Update destroys those whose
 * Animation has stopped, and entries in particles_list once their ParticleSystem stops playing.
 * OnDestroy destroys whatever is still tracked.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerSPFXManager : MonoBehaviour
{

    private GameObject  SPFX;
    private ParticleSystem SushiParticles;
    private Transform _ninja;
    private Transform _ninjaPivot;
    public List<GameObject> spfx_list;
    public List<ParticleSystem> particles_list;
    private ParticleEmitter ComboSparks;
    private ParticleEmitter ComboSparksRage;
    private ParticleEmitter Feuille;
    // public effect
    public GameObject FX_LandLeft;
    public GameObject FX_LandRight;
    public GameObject FX_LandDown;
    public GameObject FX_LandUp;
    public GameObject FX_Slash;
    public GameObject FX_Alerts;
	public GameObject FX_Hit;


    void Awake()
    {
        _ninja = transform;
        // Every spawn method reads _ninjaPivot; if no child is named "Yuki" it stays null.
        _ninjaPivot = _ninja.FindChild("Yuki");
    }

    void Start()
    {

    }

    void OnDestroy()
    {
        // Destroyed entries are skipped by Unity's null check on destroyed objects. Going
        // backwards keeps the indices valid.
        for (int i = spfx_list.Count - 1; i >= 0; i--)
        {
            if (!spfx_list[i]) continue;
            Destroy(spfx_list[i]);
        }
        for (int i = particles_list.Count - 1; i >= 0; i--)
        {
            if (!particles_list[i]) continue;
            Destroy(particles_list[i].gameObject);
        }
    }

    void Update()
    {
        for (int i = spfx_list.Count - 1; i >= 0; i--) {
            if (!spfx_list[i]) continue;
            // An effect with no Animation component is never removed here; it stays tracked until
            // OnDestroy.
            if(spfx_list[i].animation!=null)
            if (!spfx_list[i].animation.isPlaying)
            {
                Destroy(spfx_list[i]);
                spfx_list.RemoveAt(i);
            }
        }
        for (int i = particles_list.Count - 1; i >= 0; i--) {
            if (!particles_list[i]) continue;
            if (!particles_list[i].isPlaying)
            {
                Destroy(particles_list[i].gameObject);
                particles_list.RemoveAt(i);
            }
            }
    }

    public void Land(string current_position)
    {

        // The offsets are set per side: Left is x-0.3, Right is x+0.43, Top is y+0.25 and Bottom
        // is y-1. Any other string spawns nothing, and Bottom keeps the prefab's rotation.
        if (current_position == "Left")
        {
            SPFX = Instantiate(FX_LandLeft) as GameObject;
            SPFX.SetActive(true);
            spfx_list.Add(SPFX);
            SPFX.transform.position = new Vector3(_ninjaPivot.position.x - 0.3f, _ninjaPivot.position.y, _ninjaPivot.position.z);
            SPFX.transform.rotation = Quaternion.Euler(90f, 90f, 0f);
        }
        else if (current_position == "Right")
        {
            SPFX = Instantiate(FX_LandRight) as GameObject;
            SPFX.SetActive(true);
            spfx_list.Add(SPFX);
            SPFX.transform.position = new Vector3(_ninjaPivot.position.x + 0.43f, _ninjaPivot.position.y, _ninjaPivot.position.z);
            SPFX.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        }
        else if (current_position == "Top")
        {
            SPFX = Instantiate(FX_LandUp) as GameObject;
            SPFX.SetActive(true);
            spfx_list.Add(SPFX);
            SPFX.transform.position = new Vector3(_ninjaPivot.position.x, _ninjaPivot.position.y + 0.25f, _ninjaPivot.position.z);
            SPFX.transform.rotation = Quaternion.Euler(0f, 270f, 180f);
        }
		else if (current_position == "Bottom")
		{
			SPFX = Instantiate(FX_LandDown) as GameObject;
			SPFX.SetActive(true);
			spfx_list.Add(SPFX);
			SPFX.transform.position = new Vector3(_ninjaPivot.position.x, _ninjaPivot.position.y-1f, _ninjaPivot.position.z);
		}
    }

    public void Slash(Vector3 direction, Vector3 enemy_position)
    {
        float angle;
        int nb_Enemy = GameObject.Find("Ninja").GetComponent<Controller>().nb_Enemy;

        // Vector2.Angle is unsigned, from 0 to 180, so the facing test gives 0–180 one way and
        // 180–360 the other. That angle becomes the slash's z rotation.
        if (transform.rotation.eulerAngles.y > 180)
            angle = Vector2.Angle(Vector2.up, new Vector2(_ninjaPivot.position.x - direction.x, _ninjaPivot.position.y - direction.y));
        else
            angle = 180+Vector2.Angle(-1 * Vector2.up, new Vector2(_ninjaPivot.position.x - direction.x, _ninjaPivot.position.y - direction.y));

        // The slash is drawn only when the Controller on the object named "Ninja" reports exactly
        // one enemy.
        if (nb_Enemy == 1)
        {
            SPFX = Instantiate(FX_Slash) as GameObject;
            SPFX.SetActive(true);
            SPFX.transform.rotation = Quaternion.Euler(0, 180, angle);
            SPFX.transform.position = new Vector3(enemy_position.x - 0.3f, enemy_position.y + 0.9f, enemy_position.z);
            spfx_list.Add(SPFX);
        }
    }


    public void JumpStart(int iteration, float timeScale = 1)
    {
        // Only even iterations spawn smoke, and the effect shrinks as iteration grows. For
        // example, 0 gives scale 0.8, 2 gives about 0.27 and 4 gives 0.16.
        if (iteration % 2 != 0) return;
        float scale = 0.8f/(iteration+1);
        SPFX = Instantiate(Resources.Load("SmokeTrailP", typeof(GameObject))) as GameObject;
        spfx_list.Add(SPFX);
        SPFX.transform.position = _ninjaPivot.position;
        SPFX.transform.localScale = new Vector3(scale, scale, scale);
    }

    public void SmokeBomb()
    {
        SwfCameraManager.InGame.DieSmokeFX(_ninjaPivot.position, 2f);
    }

    public void StaticLightSmoke(Vector3 lightPosition)
    {
        int nb_Enemy = GetComponent<Controller>().nb_Enemy;

        // Uses the Controller on this same object, and spawns the death smoke only while its
        // nb_Enemy is nonzero.
        if (nb_Enemy != 0)
        {
            SPFX = Instantiate(Resources.Load("SmokeEnemyDeath", typeof(GameObject))) as GameObject;
            spfx_list.Add(SPFX);
            SPFX.transform.rotation = Quaternion.Euler(0, 90, 0);
            SPFX.transform.position = new Vector3(lightPosition.x, lightPosition.y + 0.75f, lightPosition.z);
        }
    }

    public void SushiExplosion(Vector3 enemyPosition, bool isShark)
    {
    }

    public void EnemyAlert(Vector3 enemyPosition)
    {
        SPFX = Instantiate(FX_Alerts) as GameObject;
        SPFX.SetActive(true);
        spfx_list.Add(SPFX);
        // The alert sits 3.5 above the enemy, shifted +0.32 or -0.5 in x depending on which way
        // this object faces.
        if (transform.rotation.eulerAngles.y < 180)
           SPFX.transform.position = new Vector3(enemyPosition.x + 0.32f, enemyPosition.y + 3.5f, enemyPosition.z);
        else
            SPFX.transform.position = new Vector3(enemyPosition.x - 0.5f, enemyPosition.y + 3.5f, enemyPosition.z);
    }

    public void FallingLeaves(Vector3 position)
    {
        float diceroll = Random.value;
        
        // Random.value lies between 0 and 1, so leaves appear on about two thirds of calls. The
        // emitter is kept only in Feuille, not in either list, so this component never destroys
        // it.
        if (diceroll < 0.66f)
        {
            Feuille = Instantiate(Resources.Load("Feuille", typeof(ParticleEmitter))) as ParticleEmitter;
         
            Feuille.transform.position = position;
        }
    }
	public void HitEffect(){
		SPFX = Instantiate(FX_Hit) as GameObject;
		SPFX.SetActive(true);
		spfx_list.Add(SPFX);
		// The z coordinate is set to 0 rather than to the pivot's z.
		SPFX.transform.position = new Vector3(_ninjaPivot.position.x, _ninjaPivot.position.y-0.5f, 0);
		SPFX.transform.rotation = Quaternion.Euler(0f, 180f, 180f);
    }

}
