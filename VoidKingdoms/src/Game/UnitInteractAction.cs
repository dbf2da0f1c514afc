using MagnaliumEngine;
using MagnaliumEngine.Net;
using MagnaliumEngine.Net.Server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VoidKingdoms.Net.Server;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// An action by which a unit can interact with an object in the world.
    /// Various types of interaction are possible.  Each individual 
    /// interaction is performed by an instance of <see cref="UnitInteractionOption"/>.
    /// </summary>
    public class UnitInteractAction : UnitAction
    {
        /// <summary>
        /// The minimum distance in meters to the target that enables the interaction.
        /// </summary>
        private float minimumInteractDistance = 0.5f;

        /// <summary>
        /// Only the id is serialized; the resolved object is a cache that InteractTarget fills
        /// lazily after loading.
        /// </summary>
        private EntityId? interactTargetId;
        private IWorldObject interactTarget;

        /// <summary>
        /// The name of the type of interaction currently in progress.
        /// </summary>
        private string interactionName;

        /// <summary>
        /// A reader that contains extra information about the kind 
        /// of interaction being performed.
        /// </summary>
        private BinaryReader reader;

        private string statusText;

        /// <summary>
        /// The target of the current interaction.
        /// Type-specific properties are stored in the <see cref="Reader"/>
        /// which should be deserialized by the 
        /// <see cref="UnitInteractionOption"/> that was created
        /// with the <see cref="IWorldObject.GetInteractionOptions(List{UnitInteractionOption})"/> method.
        /// </summary>
        public IWorldObject InteractTarget
        {
            get
            {
                // A cached object wins; the id is looked up in the world only when no object has
                // been resolved yet.
                if (interactTarget != null) return interactTarget;
                else if (!interactTargetId.HasValue) return null;

                // After deserialization the unit may not be in a world yet; returning null here
                // leaves the cache empty so a later call can try again.
                if (Unit.World == null)
                {
                    Debug.LogWarning("Unit must be placed in world to get its target");
                    return null;
                }

                // The world picks the manager by the id's type, so a restored unit, item or tile
                // feature is found alike.
                return interactTarget = 
                    interactTargetId.HasValue ? 
                    Unit.World.GetWorldObject(interactTargetId.Value) :
                    null;
            }

            set
            {
                // Id and cached object are always set together so that IsCompleted and
                // serialization agree with the target.
                interactTargetId = value == null ? null : (EntityId?)value.Id;
                interactTarget = value;
            }
        }

        /// <summary>
        /// The type of the current interaction being performed.
        /// </summary>
        public string InteractionName
        {
            get => interactionName ?? "Interact";
            set => interactionName = value;
        }

        /// <summary>
        /// A reader that contains extra information about the kind 
        /// of interaction being performed.
        /// </summary>
        public BinaryReader Reader
        {
            get => reader;
            set => reader = value;
        }

        /// <summary>
        /// The minimum distance in meters to the target that enables the interaction.
        /// Default is 0.5 meters.
        /// </summary>
        public float MinimumInteractDistance
        {
            get => minimumInteractDistance;
            set => minimumInteractDistance = value;
        }

        /// <summary>
        /// The player client who initiated the interaction.
        /// </summary>
        public IGameClient Client { get; set; }

        /// <summary>
        /// Raised when an interaction is completed, regardless of whether 
        /// it was a success or a failure.  The event handler
        /// can determine this by checking th <see cref="UnitInteractionResult.IsSuccess"/>
        /// property.
        /// </summary>
        public event Action<UnitInteractionResult> InteractionCompleted;


        /// <summary>
        /// Is the action completed?
        /// This will be true if the unit has no interaction target at the time.
        /// </summary>
        public override bool IsCompleted() => !interactTargetId.HasValue;

        /// <summary>
        /// First, the unit will attempt to move within distance of its target.
        /// Then, when the target is in range, it will attempt to perform the interaction with it.
        /// When the interaction is done, the action is considered complete.
        /// </summary>
        /// <param name="elapsed">The amount of time that elapsed.</param>
        public override void PerformAction(TimeSpan elapsed)
        {
            if (!interactTargetId.HasValue)
            {
                // Nothing to do
                statusText = "Can't perform interaction with no target";
                return;
            }

            // Reading InteractTarget resolves a target restored from a save by its id.
            if (InteractTarget == null)
            {
                // Our target has been lost
                Debug.Log($"{Unit.Name} target lost: {interactTargetId}");
                statusText = $"Interaction target lost: {interactTargetId}";
                interactTargetId = null;
                return;
            }

            // An item the unit carries in its inventory needs no approach, so the distance check
            // is skipped.
            if (Unit.Inventory.GetItem(interactTargetId.Value) == null)
            {
                var distance = Vector3.Distance(Unit.Position, interactTarget.Position);
                if (distance > minimumInteractDistance)
                {
                    // We must get within range before performing the interaction
                    var move = UnitMoveAction.Add(Unit,
                        Vector3.Lerp(Unit.Position, interactTarget.Position, 0.5f),
                        insertAtIndex: 0);
                    move.PerformAction(elapsed);
                    statusText = $"Moving towards {interactTarget.Name} ({distance:0.0} m)";
                    return;
                }
            }

            // Perform interaction
            statusText = $"Performating interaction with {interactTargetId}";
            // InteractionCompleted fires before the target is cleared, so handlers can still read
            // InteractTarget and the id.
            var result = AttemptInteraction(this);
            InteractionCompleted?.Invoke(result);

            // The id is kept only for the status text because the action completes as soon as the
            // target is cleared, whatever the result.
            var completedTargetId = interactTargetId;
            interactTargetId = null;
            if (result.IsSuccess)
                statusText = $"Completed interaction with {completedTargetId} successfully";
            else
                statusText = $"Failed to complete interaction with {completedTargetId}:\n" +
                    result.ResultDescription;
        }

        private static UnitInteractionResult AttemptInteraction(UnitInteractAction interaction)
        {
            // PerformAction has already checked the target, so this throws only if the lazy lookup
            // fails.
            IWorldObject target = interaction.InteractTarget ??
                throw new ArgumentException("Interaction target may not be null", nameof(interaction));

            var options = new List<UnitInteractionOption>();
            target.GetInteractionOptions(options);

            // Filter the options to only the ones matching the desired interaction type
            options.RemoveAll(o => o.Name != interaction.InteractionName);

            if (options.Count == 0)
                return new UnitInteractionNotFound(interaction.Unit, target, interaction.InteractionName);

            if (options.Count == 1)
                return options[0].Execute(interaction);

            // Every matching option runs, and the result is a collection that succeeds when every
            // option succeeded.
            var results = new List<UnitInteractionResult>();
            foreach (var option in options)
                results.Add(option.Execute(interaction));
            return new UnitInteractionResultCollection(results);
        }

        public class UnitInteractionResultCollection : UnitInteractionResult
        {
            public UnitInteractionResultCollection(List<UnitInteractionResult> results)
            {
                Results = results;
                IsSuccess = results.All(r => r.IsSuccess);
                ResultDescription = string.Join("\n", results.Select(r => r.ResultDescription).Where(d => !string.IsNullOrWhiteSpace(d)));
            }

            public IReadOnlyList<UnitInteractionResult> Results { get; private set; }
        }

        public class UnitInteractionNotFound : UnitInteractionResult
        {
            public UnitInteractionNotFound(Unit unit, IWorldObject targetObject, string interactionName)
            {
                Unit = unit;
                IsSuccess = false;
                ResultDescription = $"Could not find a method to {interactionName.ToLower()} the {targetObject.Name}";
            }
        }


        /// <summary>
        /// The field order here must match Deserialize exactly: a target flag and id, a name flag
        /// and string, a data flag with a length and bytes, then the status text.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            // Write interaction target
            writer.Write(interactTargetId.HasValue);
            if (interactTargetId.HasValue) interactTargetId.Value.Serialize(writer);

            // Write type of interaction
            writer.Write(interactionName != null);
            if (interactionName != null) writer.Write(interactionName);

            // Write extra interaction data
            writer.Write(Reader != null);
            if (Reader != null)
            {
                using (MemoryStream subStream = new MemoryStream())
                using (BinaryWriter subWriter = new BinaryWriter(subStream))
                {
                    // Only the bytes from the reader's current position to its end are copied, so
                    // bytes already read are not saved.
                    while (Reader.BaseStream.Position < Reader.BaseStream.Length)
                        subWriter.Write(Reader.ReadByte());
                    var bytes = subStream.ToArray();
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                    // The stream is rewound by the number of bytes copied, so an option can still
                    // read the same data after a save.
                    Reader.BaseStream.Position -= bytes.Length;
                }
            }

            writer.Write(statusText ?? "");
        }

        public override void Deserialize(BinaryReader reader)
        {
            // Read interaction target
            if (reader.ReadBoolean())
                interactTargetId = EntityId.Deserialize(reader);

            // Read type of interaction
            if (reader.ReadBoolean()) interactionName = reader.ReadString();

            // Read extra interaction data
            if (reader.ReadBoolean())
            {
                // The extra data is stored with a length prefix so it can be read back as its own
                // stream without consuming the fields after it.
                var count = reader.ReadInt32();
                var bytes = reader.ReadBytes(count);
                Reader = new BinaryReader(new MemoryStream(bytes));
            }

            // Serialize always writes this string, using an empty one when there is no status
            // text.
            statusText = reader.ReadString();
        }

        /// <summary>
        /// Instructs the unit to perform the interaction.
        /// Note: the interaction may optionally request additional information
        /// from the client via events.
        /// </summary>
        /// <param name="client">The client who initiated this interaction.</param>
        /// <param name="unit">The unit performing the interaction.</param>
        /// <param name="command">The command sent from the client.</param>
        /// <param name="interactTarget">The object that the unit should interact with.</param>
        /// <param name="interactionName">The type of interaction with which to interact.</param>
        public static UnitInteractAction Set(
            IGameClient client,
            Unit unit,
            CommandToServer command, 
            IWorldObject interactTarget,
            string interactionName = null) => unit.Actions
                .SetAction<UnitInteractAction>(a =>
                {
                    // The action keeps the command's reader, so the options read the client's
                    // extra data from wherever that stream is positioned.
                    a.Reader = command.Reader;
                    a.InteractTarget = interactTarget;
                    // This writes the field directly so a null name is stored as null and
                    // InteractionName falls back to "Interact".
                    a.interactionName = interactionName;
                    a.Client = client;
                });


        /// <summary>
        /// Adds the interaction to the unit's schedule of things to do.
        /// Note: the interaction may optionally request additional information
        /// from the client via events.
        /// </summary>
        /// <param name="client">The client who initiated this interaction.</param>
        /// <param name="unit">The unit performing the interaction.</param>
        /// <param name="command">The command sent from the client.</param>
        /// <param name="interactTarget">The object that the unit should interact with.</param>
        /// <param name="interactionName">The type of interaction with which to interact.</param>
        /// <param name="insertAtIndex">If defined, the action will be inserted at this position
        /// in the schedule, otherwise it will be appended to the end.</param>
        public static UnitInteractAction Add(
            IGameClient client,
            Unit unit,
            CommandToServer command,
            IWorldObject interactTarget,
            string interactionName,
            int? insertAtIndex = null) => unit.Actions
                .AddAction<UnitInteractAction>(a =>
                {
                    a.Reader = command.Reader;
                    a.InteractTarget = interactTarget;
                    a.interactionName = interactionName;
                    a.Client = client;
                }, insertAtIndex: insertAtIndex);


        public override string ToString() => statusText ?? string.Empty;
    }

    public class UnitInteractionResult
    {
        /// <summary>
        /// The unit that initiated the interaction and produced this result.
        /// </summary>
        public Unit Unit { get; set; }

        /// <summary>
        /// A flag indicating whether or not the interaction completed successfully.
        /// </summary>
        public virtual bool IsSuccess { get; set; }

        /// <summary>
        /// A short explanation of what happened when the interaction
        /// was attempted.  This may be displayed to the user.
        /// </summary>
        public virtual string ResultDescription { get; set; }

        /// <summary>
        /// A factory method for producing a successful result.
        /// </summary>
        /// <param name="unit">The unit that initiated the interaction.</param>
        /// <param name="description">A short message about what happened.</param>
        public static UnitInteractionResult Success(Unit unit, string description = null) => new UnitInteractionResult
        {
            Unit = unit,
            IsSuccess = true,
            ResultDescription = description
        };

        /// <summary>
        /// A factory method for producing a failure result.
        /// </summary>
        /// <param name="unit">The unit that initiated the interaction.</param>
        /// <param name="description">A short message about what happened.</param>
        public static UnitInteractionResult Fail(Unit unit, string description = null) => new UnitInteractionResult
        {
            Unit = unit,
            IsSuccess = false,
            ResultDescription = description
        };
    }
}
