using System.Collections.Generic;
using System.Linq;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// Both overloads append to the caller's list and report validity by the list being empty, so a
    /// list that already holds entries always yields false.
    /// </summary>
    public static class AvatarValidation
    {
        /// <summary>
        /// Determines whether the given avatar is valid.
        /// </summary>
        /// <returns><c>true</c> if the avatar is valid. Reasons for invalidity are added to <paramref name="invalidReasons"/>.</returns>
        public static bool IsValid(Avatar avatar, List<string> invalidReasons)
        {
            // Make sure all choosable layers are set
            foreach (var layer in Avatar.PlayerChosenLayers)
                if (!avatar.HasLayer(layer.LayerId))
                    invalidReasons.Add("Missing layer: " + layer.LayerId);

            // Make sure all choosable colors are set
            foreach (var color in Avatar.PlayerChosenColors)
                if (!avatar.HasColor(color.ColorId))
                    invalidReasons.Add("Missing color: " + color.ColorId);

            return invalidReasons.Count == 0;
        }

        /// <summary>
        /// Determines whether the given avatar is valid.
        /// </summary>
        /// <returns><c>true</c> if the avatar is valid. Reasons for invalidity are added to <paramref name="invalidReasons"/>.</returns>
        public static bool IsValid(AvatarRenderer renderer, Sex sex, Avatar avatar, List<string> invalidReasons)
        {
            // The result is ignored here; its reasons stay in the list and are counted by the
            // final check.
            IsValid(avatar, invalidReasons);

            // Make sure all options are valid
            AvatarOption[] options = renderer.GetAvatarOptions();

            // Each set layer must match a stored option by layer id and name, and that option must
            // be for this sex or unisex.
            foreach (var layer in avatar.Layers)
                if (!options.Any(o => o.LayerId == layer.Key && (o.Sex == sex || o.Sex == Sex.Both) && o.Name == avatar.GetLayer(layer.Key)))
                    invalidReasons.Add($"Invalid option for layer {layer.Key}: {avatar.GetLayer(layer.Key)}");

            return invalidReasons.Count == 0;
        }
    }
}
