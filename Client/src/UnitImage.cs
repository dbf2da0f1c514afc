/*
 * Shows a game Unit as a sprite in the 3D world and turns clicks and context-menu choices into
 * commands sent through VKClient. SetUnit binds the unit, moves its ghost-status subscription over
 * from any previous unit, and sets colors, position and the collision mesh. Update reads unit
 * without a null check, so SetUnit must run before the first frame. Each frame Update moves
 * curFade toward fadeTarget and, while the unit is ghosted, glides toward its terrain-snapped
 * position. The ghost event picks the fade target, and curFade becomes the alpha of every renderer
 * through UpdateColors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using VoidKingdoms.Game;

[RequireComponent(typeof(MeshCollider))]
public class UnitImage : MonoBehaviour, ISelectable
{
	/// <summary>
	/// Per-second factor for the Lerp in Update: at 1 and 60 fps, each frame covers about 1/60 of
	/// the remaining distance, so movement eases out.
	/// </summary>
	[SerializeField] private float approachRate = 1;
	[SerializeField] private Color unitHolderColor = Color.white;
	[SerializeField] private AudioSource audioSource;
	[SerializeField] private SpriteRenderer spriteRenderer;
	[SerializeField] private SpriteRenderer holderSpriteRenderer;
	[SerializeField] private SpriteRenderer positionMarkerSpriteRenderer;
	[SerializeField] private TrailRenderer positionMarkerTrailRenderer;
	
	private Unit unit;
	private MeshCollider spriteCollider;
	private PolygonCollider2D polygonCollider;
	private int terrainLayerMask;
	/// <summary>
	/// curFade is the current alpha, kept in [0,1]. It moves fadeRate per second toward fadeTarget,
	/// so at rate 1 a full fade takes one second.
	/// </summary>
	private float fadeTarget = 1;
	private float fadeRate = 1;
	private float curFade = 1;
	
	public Unit Unit => unit;
	public string Name => unit?.Name;
	
	private void Awake()
	{
		spriteCollider = GetComponent<MeshCollider>();
		polygonCollider = GetComponentInChildren<PolygonCollider2D>();
		// The mask limits the height raycast in Update to terrain colliders.
		terrainLayerMask = LayerMask.GetMask("Terrain");
	}

	private void Update()
	{
		Fade();
		if (!unit.Ghosted)
		{
			return;
		}
		
		// Correct height
		Vector3 position = unit.Position.Convert();
		// The ray starts 2 units above the unit's position and is 2 long, so terrain is found only
		// between that start and the position itself. On a miss the position is used unchanged.
		float raycastHeight = 2;
		if (Physics.Raycast(new Ray(position + Vector3.up * raycastHeight, Vector3.down), out RaycastHit hit, raycastHeight, terrainLayerMask))
		{
			position = hit.point;
		}
		
		// Move slowly to position towards position
		transform.position = Vector3.Lerp(transform.position, position, approachRate * Time.deltaTime);
	}

	public void SetSprite(Sprite sprite)
	{
		spriteRenderer.sprite = sprite;
		UpdateCollisionMesh();
	}

	public void PlaySound(AudioClip audioClip)
	{
		if (!audioSource)
			return;
		
		audioSource.pitch = UnityEngine.Random.Range(1.1f, 0.9f);
		audioSource.PlayOneShot(audioClip, UnityEngine.Random.Range(0.85f, 1.0f));
	}
	
	public void DamageFlash()
	{
		StartCoroutine(DamageFlashAsync());
	}
	
	private IEnumerator DamageFlashAsync()
	{
		// Fade from red to white
		float fadeRate = 2;
		float flashAmount = 1;
		// Green and blue start at 0 (pure red) and rise by 2 per second, so the flash lasts about
		// half a second. Alpha stays at curFade so the flash keeps the current fade.
		while (flashAmount > 0)
		{
			spriteRenderer.color = new Color(1, 1 - flashAmount, 1 - flashAmount, curFade);
			flashAmount -= fadeRate * Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		spriteRenderer.color = new Color(1, 1, 1, curFade);
	}

	public void SetUnit(Unit unit)
	{
		Unit prevUnit = this.unit;
		this.unit = unit;

		// Unsubscribing stops a reused image from reacting to the old unit's ghost changes.
		if (prevUnit != null)
			prevUnit.GhostStatusChanged -= OnGhostStatusChanged;
		
		unit.GhostStatusChanged += OnGhostStatusChanged;
		UpdateColors();
		// Snapping here keeps Update from lerping in from wherever the image was before.
		transform.position = unit.Position.Convert();
		
		UpdateCollisionMesh();

		if (unit.Id == VKClient.ControlUnitId)
		{
			SingletonGui<PlayGui>.Show();
			Singleton<PlayGui>.Instance.SetActiveUnit(this);
		}
	}

	public void UpdateCollisionMesh()
	{
		if (spriteRenderer.sprite == null)
		{
			spriteCollider.sharedMesh = null;
			return;
		}

		// Retrieve physics shape from sprite
		List<Vector2> shape = new();
		// Only physics shape 0 of the sprite is used.
		spriteRenderer.sprite.GetPhysicsShape(0, shape);
		polygonCollider.points = shape.ToArray();

		// Temporarily reset positions too avoid including them in the mesh
		Vector3 ogPosition;
		Quaternion ogRotation;
		polygonCollider.transform.GetPositionAndRotation(out ogPosition, out ogRotation);
		polygonCollider.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
		
		// Create mesh from sprite physics shape and set it as our collision mesh
		polygonCollider.enabled = true;
		Mesh mesh = polygonCollider.CreateMesh(true, false);
		polygonCollider.enabled = false;
		
		// Restore old position
		polygonCollider.transform.SetPositionAndRotation(ogPosition, ogRotation);
		
		// Correct mesh position offset
		var vertices = mesh.vertices;
		for (int i = 0; i < vertices.Length; i++)
		{
			// Subtracts this object's x and y, so a vertex at (5.5, 1, 0) with the object at (5,
			// 0, 3) becomes (0.5, 1, 0). z is left as it is.
			vertices[i] = new Vector3(vertices[i].x - transform.position.x, vertices[i].y - transform.position.y, vertices[i].z);
		}
		
		mesh.SetVertices(vertices);
		
		spriteCollider.sharedMesh = mesh;
	}

	public void SetUnitHolderColor(Color color)
	{
		color.a = curFade;
		unitHolderColor = color;
		UpdateColors();
	}

	private void UpdateColors()
	{
		Color color = spriteRenderer.color; 
		color.a = curFade;
		spriteRenderer.color = color;
		
		unitHolderColor.a = curFade;
		if (holderSpriteRenderer != null)
		{
			holderSpriteRenderer.color = unitHolderColor;
		}
		positionMarkerSpriteRenderer.color = unitHolderColor;
		// A single color key at time 0 gives the whole trail one color.
		positionMarkerTrailRenderer.colorGradient = new Gradient() { colorKeys = new [] { new GradientColorKey(unitHolderColor, 0) } }; 
	}
	
	private void OnGhostStatusChanged()
	{
		// A ghosted unit is snapped to its position and faded in. Otherwise it fades out, and its
		// mesh collider is turned off.
		if (unit.Ghosted)
		{
			transform.position = unit.Position.Convert();
			FadeIn();
		}
		else
		{
			FadeOut();
		}
	}

	public void OnHighlighted(SelectionEventArgs args)
	{
	}

	public void OnUnhighlighted(SelectionEventArgs args)
	{
	}

	public void OnSelecting(SelectionEventArgs args)
	{
		// Called first, so clicking a unit never selects it and only triggers the action below.
		args.PreventSelection();
		
		// Don't process player unit interactions
		if (Unit?.Id == VKClient.ControlUnitId) 
			return;

		// Characters that are NPCs are talked to, other characters get nothing, and non-character
		// units are attacked while alive and looted once dead.
		if (Unit.Character != null)
		{
			if (Unit.Character.IsNpc)
				VKClient.SendUnitInteraction(unit.Id, "Talk", null);
		}
		else
		{
			// Attack if alive. If dead, loot
			if (Unit.IsAlive)
			{
				VKClient.SendCommand("Attack", writer => { unit.Id.Serialize(writer); });
			}
			else
			{
				VKClient.SendUnitInteraction(unit.Id, "Loot", null);
			}
		}
	}

	public void OnDeselecting(SelectionEventArgs args)
	{
	}

	public void PopulateContextMenuOptions(ContextMenuData menu)
	{
		// Other units get Attack when alive with no character, Talk when alive NPCs, and Loot when
		// dead. Examine is added for every unit, the controlled one included.
		bool isControlUnit = unit.Id == VKClient.ControlUnitId;
		bool isAlive = unit.IsAlive;
		bool hasCharacter = unit.Character != null;
		bool isNpc = unit.Character != null && unit.Character.IsNpc;

		if (!isControlUnit)
		{
			if (isAlive && !hasCharacter)
			{
				menu.AddOption(GetAttackOption());
			}
			
			if (isAlive && isNpc)
			{
				menu.AddOption(GetTalkOption());
			}

			if (!isAlive)
			{
				menu.AddOption(GetLootOption());
			}
		}
		
		menu.AddOption(GetExamineOption());
	}

	/// <summary>
	/// Follows the same choices as OnSelecting, returning null for the controlled unit and for
	/// characters that are not NPCs.
	/// </summary>
	public ContextMenuOption GetPrimaryInteractionOption(ContextMenuData menu)
	{
		// Don't process player unit interactions
		if (Unit?.Id == VKClient.ControlUnitId) 
			return null;

		if (Unit.Character != null)
		{
			return Unit.Character.IsNpc 
				? GetTalkOption()
				: null;
		}

		return Unit.IsAlive
			? GetAttackOption()
			: GetLootOption();
	}

	private ContextMenuOption GetAttackOption()
	{
		// The callback reads the unit field when it runs, so it acts on whichever unit is bound at
		// that moment.
		return new ContextMenuOption("Attack", $"Attack {unit}", async () =>
		{
			await VKClient.SendCommand("Attack", writer => { unit.Id.Serialize(writer); });
		});
	}

	private ContextMenuOption GetTalkOption()
	{
		return new ContextMenuOption("Talk", $"Talk to {unit}", async () =>
		{
			await VKClient.SendUnitInteraction(unit.Id, "Talk", null);
		});
	}

	private ContextMenuOption GetLootOption()
	{
		return new ContextMenuOption("Bank", $"Loot {unit}", async () =>
		{
			await VKClient.SendUnitInteraction(unit.Id, "Loot", null);
		});
	}

	private ContextMenuOption GetExamineOption()
	{
		return new ContextMenuOption("Examine", $"Examine {unit}", async () =>
		{
			await VKClient.SendUnitCommand("Examine", writer => { unit.Id.Serialize(writer); });
		});
	}

	private void Fade()
	{
		if (fadeTarget != curFade)
		{
			float change = fadeTarget > curFade ? 1 : -1;
			// Example: curFade 1, target 0, rate 1, deltaTime 0.02 gives 0.98. The clamp lands
			// exactly on 0 or 1, so the inequality check stops once the target is reached.
			curFade = Mathf.Clamp(curFade + change * (fadeRate * Time.deltaTime), 0, 1);
			UpdateColors();
		}
	}

	public void FadeIn()
	{
		fadeTarget = 1;
		spriteCollider.enabled = true;
		// The trail is cleared before it is re-enabled, so it draws no streak from an old
		// position.
		positionMarkerTrailRenderer.Clear();
		positionMarkerTrailRenderer.enabled = true;
	}
	
	public void FadeOut()
	{
		fadeTarget = 0;
		spriteCollider.enabled = false;
		positionMarkerTrailRenderer.Clear();
		positionMarkerTrailRenderer.enabled = false;
	}
}
