/*
 * Drives a selection highlight on a game object through a per-frame state machine: INIT sets up,
 * FADE_IN runs for half a second, IDLE holds or pulses, FADE_OUT ramps down over 0.3 s, DISPOSING
 * restores the look, and DISABLED does nothing. Reset either collects the object's renderers or,
 * when ghosting is allowed and the "Pristine" child is inactive, clones that child into a ghost
 * that shares one selection material. With high-detail quality, each renderer's shader is swapped
 * for a "Selected" variant found by name and driven through shader floats. With low detail, the
 * renderer's _Color is tinted instead. Colour changes wait in a pending field until the next
 * Update, and build or repair events for this object end ghosting.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using units;
using units.states;
using world;
using utils;

public class SelectionRenderer : MonoBehaviour
{
	/// <summary>
	/// Update advances through these in order; FadeIn, FadeOut and Disable jump directly to a
	/// state.
	/// </summary>
	private const int INIT = 0;
	private const int FADE_IN = 1;
	private const int IDLE = 2;
	private const int FADE_OUT = 3;
	private const int DISPOSING = 4;
	private const int DISABLED = 5;
	
	/// <summary>
	/// FADE_TIME is the fade-out length in seconds, and SELECTION_LIFETIME is the fade-in length.
	/// </summary>
	private const float FADE_TIME = 0.3f;
	private const float SELECTION_LIFETIME = 0.5f;
	
	public static readonly Color VALID_COLOR			= new Color(0.105f, 0.365f, 0.75f);
	public static readonly Color VALID_COLOR_LOW_DETAIL	= new Color(0.75f, 1f, 2f);
	public static readonly Color INVALID_COLOR			= new Color(0.5f, 0f, 0f);
	public static readonly Color INVALID_COLOR_LOW_DETAIL	= new Color(1.5f, 1f, 1f);
	
	private int m_currentState = 0;
	private float m_timer = 0f;
	private float m_fade = 0f;
	
	public bool AllowGhost = false;
	public bool IgnoreFX = true;
	public bool SinglePing = false;
	public bool Pulse = false;
	public bool DoNotFilter = false;
	
	private float m_normalizedLife = 0f;
	private float m_startTime = 0f;
	private float m_currentLife = 0f;
	private List<Renderer> m_renderers;
	
	private Color m_color = VALID_COLOR;
	/// <summary>
	/// Color.clear means that nothing is pending, so SetColor(Color.clear) is never applied.
	/// </summary>
	private Color m_dirtyColor = Color.clear;
	
	private bool m_isGhost = false;
	private Material m_ghostMaterial = null;
	private GameObject m_ghostObject = null;
	
	/// <summary>
	/// Shared by every instance and keyed by base shader name, so each name is looked up with
	/// Shader.Find only once.
	/// </summary>
	private static Dictionary<string, ShaderSwapInfo> m_shaderCache = new Dictionary<string, ShaderSwapInfo>();
	
	private void Start()
	{
		Reset();
	}
	
	private void onBuilt(int id, object data)
	{
		updateFromEvent(id);
		// The build event arrives for any object; only a match on this object's instance id
		// disables the highlight.
		if (id == gameObject.GetInstanceID()) {
			gameObject.GetComponent<SelectionRenderer>().Disable();
		}
	}
	
	private void onObjectRepair(int id)
	{
		if (updateFromEvent(id)) {
			FadeOut(true);
		}
	}
	
	private bool updateFromEvent(int id)
	{
		// Clearing AllowGhost before Reset makes Reset collect the real renderers instead of
		// showing the ghost.
		if (AllowGhost && id == gameObject.GetInstanceID()) {
			AllowGhost = false;
			Reset();
			return true;
		}
		return false;
	}
	
	public void Reset()
	{
		// A ghost that is currently shown is hidden before m_isGhost is recomputed, so it is not
		// left visible when ghosting turns off.
		m_renderers = new List<Renderer>();
		if (m_isGhost && m_ghostObject != null) {
			m_ghostObject.SetActive(false);
		}
		m_isGhost = false;
		
		if (AllowGhost) {
			Transform ghost = UnityUtils.getTransform(gameObject, "Pristine");
			if (ghost != null) {
				// The object counts as a ghost only when a "Pristine" child exists and is
				// inactive; with no such child, m_isGhost stays false.
				m_isGhost = !ghost.gameObject.activeInHierarchy;
			}
			if (m_isGhost) {
				InitGhost(ghost.gameObject);
			}
			else {
				UnityUtils.getRenderers(gameObject, ref m_renderers, new List<string> {"FXGlow"}, DoNotFilter ? string.Empty : "fx", "icon", "lut");
			}
		}
		else {
			UnityUtils.getRenderers(gameObject, ref m_renderers, new List<string> {"FXGlow"}, DoNotFilter ? string.Empty : "fx", "icon", "lut");
		}

		if (InitQualitySettings.UseHighDetailSelection) {
			for (int i = 0; i < m_renderers.Count; ++i) {
				// Swaps to the "Selected" variant, or the same shader when none exists, and seeds
				// the selection parameters; renderer.material gives each renderer its own material
				// instance, so shared materials are left untouched.
				Shader shader = GetShader(m_renderers[i].material.shader.name, true);
				
				if (shader != null) {
					m_renderers[i].material.shader = shader;
					m_renderers[i].material.SetFloat("_SelectionFalloffExponent", 0.66f);
					m_renderers[i].material.SetFloat("_SelectionFalloffMultiplier", 1.01f);
					m_renderers[i].material.SetColor("_SelectionColor", m_color);
					m_renderers[i].material.SetTexture("_SelectionMaskTex", TextureCache.getTexture("fx:textures/Selection2"));
				}
			}
		}

		// Init then runs on the next Update.
		m_currentState = INIT;
	}
	
	private void InitGhost(GameObject ghostObj)
	{
		if (m_ghostObject == null) {
			// Built only once; later Resets reuse the existing ghost, and children whose names
			// contain "CommandShip" are cloned under it as well.
			m_ghostObject = ghostObj.DeepClone(transform, new Type[] { typeof(MeshRenderer), typeof(MeshFilter) }, new string[] { "Untagged" }, true);
			m_ghostObject.name = "Ghost";
			
			foreach (Transform child in transform) {
				if (child.name.Contains("CommandShip")) {
					child.gameObject.DeepClone(m_ghostObject.transform, new Type[] { typeof(MeshRenderer), typeof(MeshFilter) }, new string[] { "Untagged" }, true);
				}
			}
			
			if (InitQualitySettings.UseHighDetailSelection) {
				m_ghostMaterial = UnityEngine.Object.Instantiate(MaterialCache.getMaterial("Material/SelectionMaterial")) as Material;
			}
			else {
				m_ghostMaterial = UnityEngine.Object.Instantiate(MaterialCache.getMaterial("Material/SelectionMaterialLowDetail")) as Material;
			}
			
			// One material instance covers the whole ghost, so SetMaterialProperty sets it once
			// instead of per renderer.
			m_ghostObject.setMaterial(m_ghostMaterial, new string[0]);
			
			// Event subscriptions are made only when the ghost is first built; OnDestroy removes
			// them.
			if (StateDispatcher.instance != null) {
				StateDispatcher.instance.OnBuilt += new StateDispatcher.OnEvent(this.onBuilt);
			}
			if (WorldDispatcher.instance != null) {
				WorldDispatcher.instance.OnObjectRepair += new WorldDispatcher.onTargetedCallback(this.onObjectRepair);
			}
		}
	}
	
	private struct ShaderSwapInfo
	{
		private Shader m_originalShader;
		private Shader m_selectedShader;
		
		public ShaderSwapInfo(string key)
		{
			m_originalShader = Shader.Find(key);
			// Without a shader named key + "Selected", both lookups return the original, so
			// swapping does nothing.
			m_selectedShader = Shader.Find(key + "Selected");
			
			if (m_selectedShader == null) {
				m_selectedShader = m_originalShader;
			}
		}
		
		public Shader Get(bool isSelected)
		{
			if (isSelected) {
				return m_selectedShader;
			}
			return m_originalShader;
		}
	}
	
	private Shader GetShader(string shaderName, bool isSelected)
	{
		if (!m_shaderCache.ContainsKey(shaderName)) {
			m_shaderCache.Add(shaderName, new ShaderSwapInfo(shaderName));
		}
		return m_shaderCache[shaderName].Get(isSelected);
	}

	private void Init()
	{
		SetShaders(true);
		
		if (InitQualitySettings.UseHighDetailSelection) {
			SetMaterialProperty("_LocalTime", 0f);
		}
		else {
			UpdateColor(Color.white);
		}
		
		if (m_isGhost) {
			m_ghostObject.SetActive(true);
		}
		
		// _LocalTime counts from this start and is clamped by Update to 0–10 seconds; m_fade is
		// reset so that FADE_OUT starts at 1.
		m_startTime = Time.fixedTime;
		SetMaterialProperty("_Fade", 1f);
		m_normalizedLife = 0;
		m_fade = FADE_TIME;
		m_currentLife = 0;
	}
	
	public void FadeIn()
	{
		m_currentState = INIT;
	}
	
	public void FadeOut(bool force)
	{
		// A non-forced fade-out before Init has run skips the fade and goes straight to DISPOSING.
		if (!force && m_currentState == INIT) {
			m_currentState = DISPOSING;
		}
		else {
			m_currentState = FADE_OUT;
		}
	}
	
	private void OnDestroy()
	{
		if (StateDispatcher.instance != null) {
			StateDispatcher.instance.OnBuilt -= new StateDispatcher.OnEvent(this.onBuilt);
		}
		if (WorldDispatcher.instance != null) {
			WorldDispatcher.instance.OnObjectRepair -= new WorldDispatcher.onTargetedCallback(this.onObjectRepair);
		}
		UnityUtils.destroyEverything(gameObject);
	}
	
	private void Update()
	{
		// Applies a pending colour only when it differs from the current one and is not the clear
		// sentinel.
		if (m_dirtyColor != m_color && m_dirtyColor != Color.clear) {
			m_color = m_dirtyColor;
			UpdateColor(m_color);
		}
		
		switch(m_currentState) {
		case INIT:
			Init();
			m_currentState = FADE_IN;
			break;
		
		case FADE_IN:
			m_currentLife += Time.deltaTime;
			// For example, 0.25 s in gives 0.25 / 0.5 = 0.5; from 0.5 s on, the value clamps to
			// exactly 1 and the state moves to IDLE.
			m_normalizedLife = Mathf.Clamp01(m_currentLife / SELECTION_LIFETIME);
			
			if (!InitQualitySettings.UseHighDetailSelection) {
				UpdateColor(m_color);
			}
			
			if (m_normalizedLife == 1f) {
				m_currentState = IDLE;
			}
			break;
		
		case IDLE:
			if (SinglePing) {
				m_currentState = FADE_OUT;
				return;
			}
			else if (Pulse) {
				m_currentLife += Time.deltaTime;
				// |sin(2t)| swings between 0 and 1 and repeats every π/2 ≈ 1.57 s.
				m_normalizedLife = Mathf.Abs(Mathf.Sin(m_currentLife * 2f));
				
				if (InitQualitySettings.UseHighDetailSelection) {
					SetMaterialProperty("_Fade", m_normalizedLife);
				}
				else {
					UpdateColor(Color.Lerp(m_color, Color.white, m_normalizedLife));
				}
			}
			break;
			
		case FADE_OUT:
			m_fade -= Time.deltaTime;
			// Falls from 1 toward 0; for example, 0.15 s into the fade gives 0.15 / 0.3 = 0.5. It
			// can pass below 0 on the last frame.
			float life = m_fade / FADE_TIME;
			
			// Low-detail ghosts fall through to _Fade on the ghost material, because UpdateColor
			// skips ghosts.
			if ((!InitQualitySettings.UseHighDetailSelection && !m_isGhost)) {
				UpdateColor(Color.Lerp(Color.white, m_color, life));
			}
			else {
				SetMaterialProperty("_Fade", life);
			}
			
			if (life <= 0f) {
				m_currentState = DISPOSING;
			}
			break;
			
		case DISPOSING:
			if (InitQualitySettings.UseHighDetailSelection) {
				SetShaders(false);
			}
			else {
				UpdateColor(Color.white);
			}
			
			if (m_isGhost) {
				m_ghostObject.SetActive(false);
			}
			
			m_currentState = DISABLED;
			break;
			
		case DISABLED:
			// Returns before the _LocalTime update, as the SinglePing branch also does for its
			// frame.
			return;
		}
		
		if (InitQualitySettings.UseHighDetailSelection) {
			SetMaterialProperty("_LocalTime", Mathf.Clamp(Time.fixedTime - m_startTime, 0f, 10f));
		}
	}
	
	public void Disable()
	{
		m_currentState = DISPOSING;
	}
	
	private void SetShaders(bool isSelected)
	{
		if ((InitQualitySettings.UseHighDetailSelection) && (!m_isGhost)) {
			for (int i = 0; i < m_renderers.Count; ++i) {
				if (m_renderers[i] != null) {
					string shaderName = m_renderers[i].material.shader.name;
					// When restoring, strips the suffix so the cache key is the base name; for
					// example, "X/LitSelected" becomes "X/Lit", which returns the original shader.
					if (!isSelected && shaderName.EndsWith("Selected")) {
						shaderName = shaderName.Substring(0, shaderName.Length - "Selected".Length);
					}
					m_renderers[i].material.shader = GetShader(shaderName, isSelected);
				}
			}
		}
	}
	
	private void SetMaterialProperty(string property, float value)
	{
		if (m_isGhost) {
			m_ghostMaterial.SetFloat(property, value);
		}
		else {
			foreach (Renderer renderer in m_renderers) {
				if (renderer != null) {
					renderer.material.SetFloat(property, value);
				}
			}
		}
	}
	
	public void SetColor(Color color)
	{
		m_dirtyColor = color;
	}
	
	private void UpdateColor(Color color)
	{
		// Ghosts are skipped, because their look is driven only through _Fade on the shared
		// material.
		if (!m_isGhost) {
			foreach (Renderer renderer in m_renderers) {
				if (renderer != null) {
					if (InitQualitySettings.UseHighDetailSelection) {
						renderer.material.SetColor("_SelectionColor", color);
					}
					else {
						renderer.material.SetColor("_Color", color);
					}
				}
			}
		}
	}
}
