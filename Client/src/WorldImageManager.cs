/*
 * Binds a world to the client's visual managers and plays networked sounds on the images of world
 * entities. SetWorld stores the world, hands its grid, tile features, units and items to the
 * matching managers, and lets the environment manager choose the skybox. While enabled, the
 * component listens to incoming network events. For a sound event with a source entity, it works
 * out the entity's kind from its id, finds that entity's image through the right manager and plays
 * the sound key there.
 */
using System;
using UnityEngine;
using VoidKingdoms.Game;
using VoidKingdoms.Net.Events;
using static VKClient;

public class WorldImageManager : MonoBehaviour
{
    [SerializeField]
    private WorldEnvironmentManager worldEnvironmentManager;
    public WorldEnvironmentManager WorldEnvironmentManager => worldEnvironmentManager;

    [SerializeField]
    private UnitImageManager unitImageManager;
    public UnitImageManager UnitImageManager => unitImageManager;

    [SerializeField]
    private GridTileImageManager gridTileImageManager;
    public GridTileImageManager GridTileImageManager => gridTileImageManager;

    [SerializeField]
    private TileFeatureImageManager tileFeatureImageManager;
    public TileFeatureImageManager TileFeatureImageManager => tileFeatureImageManager;

    [SerializeField]
    private ItemImageManager itemImageManager;
    public ItemImageManager ItemImageManager => itemImageManager;

    private World world;

    /// <summary>
    /// A null world passes null to each manager through the null-conditional accesses instead of
    /// throwing.
    /// </summary>
    public void SetWorld(World world)
    {
        this.world = world;

        worldEnvironmentManager.SetWorld(world);
        gridTileImageManager.SetGrid(world?.Grid);
        tileFeatureImageManager.SetTileFeatureManager(world?.TileFeatureManager);
        unitImageManager.SetUnitManager(world?.UnitManager);
        itemImageManager.SetItemManager(world?.ItemManager);
    }

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps the handler attached only while
        // the component is enabled.
        Client.NetEventReceived += OnClientNetEventReceived;
    }

    private void OnDisable()
    {
        Client.NetEventReceived -= OnClientNetEventReceived;
    }

    /// <summary>
    /// Ignores every event other than PlaySoundEvent.
    /// </summary>
    private void OnClientNetEventReceived(GameEvent netEvent)
    {
        if (netEvent is PlaySoundEvent playSoundEvent)
        {
            if (playSoundEvent.SourceEntityId.HasValue)
            {
                // Before SetWorld, or after SetWorld(null), there is no entity to play the sound on.
                if (world == null)
                    return;

                EntityId entityId = playSoundEvent.SourceEntityId.Value;
                // The id itself tells which entity kind it belongs to; only Unit, TileFeature and
                // Item are handled, and any other kind logs a warning and plays nothing.
                Type entityIdType = EntityId.GetEntityIdType(entityId);

                Debug.Log($"{playSoundEvent.SoundKey}, {playSoundEvent.SourceEntityId}, {playSoundEvent.WorldPosition}");

                if (entityIdType == typeof(Unit))
                {
                    // Resolves the id to an entity through the current world's manager, then to
                    // its image; the image manager plays the sound on that image.
                    Unit unit = world.UnitManager.GetUnit(entityId);

                    UnitImage unitImage = unitImageManager.GetUnitImage(unit);
                    unitImageManager.PlaySound(unitImage, playSoundEvent.SoundKey);
                }
                else if (entityIdType == typeof(TileFeature))
                {
                    TileFeature tileFeature = world.TileFeatureManager.GetTileFeature(entityId);

                    TileFeatureImage tileFeatureImage = tileFeatureImageManager.GetTileFeatureImage(tileFeature);
                    tileFeatureImageManager.PlaySound(tileFeatureImage, playSoundEvent.SoundKey);
                }
                else if (entityIdType == typeof(Item))
                {
                    Item item = world.ItemManager.GetItem(entityId);

                    ItemImage itemImage = itemImageManager.GetItemImage(item);
                    itemImageManager.PlaySound(itemImage, playSoundEvent.SoundKey);
                }
                else
                {
                    Debug.LogWarning($"Unsupported sound playing type: {entityIdType}, of {entityId}");
                }
            }
            else
            {
                throw new NotImplementedException("Playing sounds in arbitrary positions not implemented yet");
            }
        }
    }
}
