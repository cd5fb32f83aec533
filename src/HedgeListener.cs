/*
 * Keeps a set of particle systems attached to the vehicle and each frame turns their emission on
 * or off from the EmitHedgeParticles flag, which HedgeDamageController sets while the player is
 * inside a hedge trigger.
 */
using UnityEngine;

//Handles the activation of hedge particle effects on the player's vehicle when driving through hedges.

public class HedgeListener : MonoBehaviour
{
	public GameObject[] m_oParticlesToPlay;
	public Vector3 m_vParticleOffset;
	
	private ParticleSystem[] m_pParticleInstances;
	
	private bool m_bEmitHedgeParticles = false;
	private bool m_bFirstPlay = true;
	
	void Start()
	{	
		m_pParticleInstances = new ParticleSystem[m_oParticlesToPlay.Length];
		
		if(m_pParticleInstances.Length > 0)
		{
			for(int i=0; i < m_oParticlesToPlay.Length; i++)
			{			
				// Each prefab is instantiated once and parented at the offset; an instance without
				// a ParticleSystem leaves a null slot that the emit and stop loops skip.
				GameObject particleInstance = Instantiate(m_oParticlesToPlay[i]) as GameObject;
				m_pParticleInstances[i] = particleInstance.GetComponent<ParticleSystem>();

				if(!m_pParticleInstances[i])
				{				
					continue;
				}

				m_pParticleInstances[i].transform.parent = transform;
				m_pParticleInstances[i].transform.localPosition = m_vParticleOffset;
				m_pParticleInstances[i].transform.localRotation = Quaternion.identity;
			}
		}
	}
	
	void Update() 
	{	
		if(m_bEmitHedgeParticles)
		{
			if(m_pParticleInstances.Length > 0)
				EmitParticles();
		}
		else
		{
			if(m_pParticleInstances.Length > 0)
				StopParticles();
		}
	}

	public void EmitParticles()
	{
		for(int i=0; i < m_pParticleInstances.Length; i++)
		{	
			if(!m_pParticleInstances[i])
				continue;
			
			// Only the first EmitParticles call toggles every instance off and on before playing;
			// m_bFirstPlay clears after that pass.
			if(m_bFirstPlay)
			{
				m_pParticleInstances[i].gameObject.SetActive(false);			//Disable and enable to fix a nasty first time emit initalisation hiccup.
				m_pParticleInstances[i].gameObject.SetActive(true);
				
			}
			
			if(!m_pParticleInstances[i].isPlaying)
			{
				m_pParticleInstances[i].Play();
			}
		
			if(!m_pParticleInstances[i].enableEmission)
			{
				m_pParticleInstances[i].enableEmission = true;
			
				// Emission is switched on each direct child's particle system too, so nested
				// effects follow their parent.
				foreach(Transform child in m_pParticleInstances[i].transform)
				{
					child.particleSystem.enableEmission = true;
				}
			}
		}
		
		m_bFirstPlay = false;
	}
	
	public void StopParticles()
	{
		for(int i=0; i < m_pParticleInstances.Length; i++)
		{		
			if(!m_pParticleInstances[i])
				continue;
			
			// Stopping only turns emission off, so particles already alive finish their lifetime
			// instead of vanishing.
			if(m_pParticleInstances[i].enableEmission)
			{
				m_pParticleInstances[i].enableEmission = false;
			
				foreach(Transform child in m_pParticleInstances[i].transform)
				{
					child.particleSystem.enableEmission = false;
				}
			}
		}
	}
	
    //---------------------------------------------------
    // Getters & Setters

    public bool EmitHedgeParticles{ set{ m_bEmitHedgeParticles = value; } get { return m_bEmitHedgeParticles; } }
}
