/*
 * Looks up avatar options in a datablock collection and composes an avatar image from them.
 * GetImageBytes builds its option list in three passes. It takes the options named by the avatar's
 * own layers, then the sex's default options for slots still empty, then drops slots concealed by
 * a filled higher slot. It then copies each option's image layers, tints the colorizable ones,
 * sorts them by draw order and passes the result to the composite image renderer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using MagnaliumEngine;
using MagnaliumEngine.Data;
using Debug = MagnaliumEngine.Debug;

namespace VoidKingdoms.Game
{
    public class AvatarRenderer
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DatablockCollection dc;
        private readonly ICompositeImageRenderer compositeImageRenderer;

        public AvatarRenderer(ICompositeImageRenderer compositeImageRenderer, DatablockCollection datablockCollection)
        {
            dc = datablockCollection;
            this.compositeImageRenderer = compositeImageRenderer;
        }

        public AvatarOption[] GetAvatarOptions(Func<AvatarOption, bool>? predicate = null)
        {
            var allOptions = dc.FetchAll<AvatarOption>();
            // A null predicate is replaced by one that accepts every option, so all stored options
            // are returned.
            return allOptions.Where(predicate ?? (o => true)).ToArray();
        }

        /// <summary>
        /// A blank or whitespace name returns null without querying the collection.
        /// </summary>
        public AvatarOption? GetAvatarOption(string datablockName) =>
            string.IsNullOrWhiteSpace(datablockName) ? null : dc.Fetch<AvatarOption>(datablockName);

        public void AddAvatarOption(AvatarOption option) => dc.Store(option);

        public byte[] GetImageBytes(Sex sex, Avatar avatar, int size)
        {
            var layers = new List<AvatarOption>();
            var drawLayers = new List<CompositeImageLayer>();

            foreach ((string attribute, string? value) in avatar.Layers)
            {
                // Empty slots are skipped without a warning; only names that fail to resolve are
                // logged.
                if (string.IsNullOrWhiteSpace(value))
                    continue;

                var avatarLayerOption = GetAvatarOption(value);
                if (avatarLayerOption == null)
                {
                    Debug.LogWarning($"Could not find avatar-defined option: {value} ({attribute})");
                    continue;
                }

                layers.Add(avatarLayerOption);
            }

            foreach(string layerName in Avatar.SexDefaultOptions[sex])
            {
                var avatarLayerOption = GetAvatarOption(layerName);
                if (avatarLayerOption == null)
                {
                    Debug.LogWarning($"Could not find default avatar option: {layerName}");
                    continue;
                }

                // Defaults only fill slots the avatar has not already filled, so the avatar's
                // choice for a LayerId wins. If two defaults share a slot, the first one listed is
                // kept.
                if (layers.Any(o => o.LayerId == avatarLayerOption.LayerId)) continue;

                layers.Add(avatarLayerOption);
            }

            foreach(var concealment in Avatar.LayerConcealment)
            {
                // ToArray takes a snapshot so that RemoveAll can change layers during the loop. A
                // high option conceals only when it has image layers. For example, if a
                // concealment pair maps slot X to slot Y and the X option has two layers, every
                // option in slot Y is dropped.
                foreach (AvatarOption highOption in layers.Where(o => o.LayerId == concealment.Key).ToArray())
                    if(highOption.Layers.Count > 0)
                        layers.RemoveAll(o => o.LayerId == concealment.Value);

            }

            foreach (var layer in layers)
            {
                // The color id is looked up per slot, so all image layers of one option get the
                // same color.
                string layerColor = avatar.GetLayerColorId(layer.LayerId);
                foreach (var drawLayer in layer.Layers)
                {
                    // CompositeImageLayer is a struct, so setting Color on this copy leaves the
                    // stored option unchanged.
                    var layerCopy = drawLayer;
                    if (layerCopy.Colorize)
                        layerCopy.Color = avatar.GetColor(layerColor);

                    drawLayers.Add(layerCopy);
                }
            }

            // OrderBy is stable, so layers with equal DrawOrder keep their insertion order, with
            // avatar choices ahead of defaults.
            var image = new CompositeImage(drawLayers.OrderBy(l => l.DrawOrder));
            return compositeImageRenderer.GetImageBytes(image, size, 0,0,0,0);
        }
    }
}
