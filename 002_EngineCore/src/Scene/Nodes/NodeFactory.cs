using System;
using System.Collections.Generic;
using System.Linq;
using EngineCore.Common.Resources;
using Microsoft.Xna.Framework;

namespace EngineCore.Scene.Nodes
{
    /// <summary>
    /// Interface for creating custom nodes from a content item.
    /// </summary>
    public interface ICustomNodeFactory
    {
        /// <summary>
        /// Create a node from a content item's data.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="game"></param>
        /// <param name="sceneGraph"></param>
        /// <returns></returns>
        INode CreateNodeFromContentItem( ContentItem item, Game game, SceneGraph sceneGraph );
        /// <summary>
        /// Create a copy of the passed in node.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="game"></param>
        /// <param name="sceneGraph"></param>
        /// <returns></returns>
        INode CreateCopy( INode node, Game game, SceneGraph sceneGraph );
    }

    /// <summary>
    /// Creates nodes from content items, or makes copies of nodes.
    /// </summary>
    public static class NodeFactory
    {
        /// <summary>
        /// List of node factories.
        /// </summary>
        private static List<ICustomNodeFactory> sm_customFactories;

        /// <summary>
        /// List of custom factories.
        /// </summary>
        public static IList<ICustomNodeFactory> CustomFactories
        {
            get { return sm_customFactories; }
            // The setter ignores its value, so the list can only be changed by adding to or
            // removing from the instance returned by the getter.
            set { }
        }

#region Static methods
        /// <summary>
        /// Create internally.
        /// </summary>
        static NodeFactory()
        {
            sm_customFactories = new List<ICustomNodeFactory>();
        }

        /// <summary>
        /// Sets the values of INode interfaces to the new INode.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="toCopy"></param>
        private static void SetupINodeCommon( ref INode node, INode toCopy )
        {
            // Only the transform, name, visibility and material are copied; type-specific fields
            // are set by each caller before this runs.
            node.Position = toCopy.Position;
            node.Orientation = toCopy.Orientation;
            node.SetScale( toCopy.ScaleVector );
            node.Name = toCopy.Name;

            // controllers need new ways of handling copies
            node.Controller = null;
            node.IsVisible = toCopy.IsVisible;
            node.MaterialName = toCopy.MaterialName;
        }

        /// <summary>
        /// Creates a new instance of INode, sets it up from it's content item, initializes it, then
        /// returns it.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="game"></param>
        /// <param name="sceneGraph"></param>
        /// <returns></returns>
        public static INode CreateNodeFromContentItem( ContentItem item, Game game, SceneGraph sceneGraph )
        {
            INode result = null;
            // Built-in types are matched first, so a custom factory is never asked about Model,
            // Particle or placeable GameEffect items. A GameEffect that is not placeable falls
            // through to the custom factories.
            if ( item.Type == "Model" )
            {
                var model = new ModelNode();
                model.ModelID = item.ID;
                result = model;
            }
            else if ( item.Type == "Particle" )
            {
                var particle = new ParticleEmitterNode();
                particle.ParticleSettingsID = item.ID;
                result = particle;
            }
            else if ( item.Type == "GameEffect" && item.Placeable )
            {
                var effect = new EffectNode();
                effect.GameEffectID = item.ID;
                result = effect;
            }
            else
            {
                int factoryCount = sm_customFactories.Count;
                // Factories are tried in list order and the first non-null result wins, so a
                // factory added earlier takes priority.
                for ( int i = 0; i < factoryCount; i++ )
                {
                    result = sm_customFactories[ i ].CreateNodeFromContentItem( item, game, sceneGraph );
                    if ( result != null )
                        break;
                }
            }

            // When nothing matches, the result is null and no initialization runs; callers must
            // handle a null return.
            if ( result != null )
            {   
                result.MaterialName = item.MaterialName;
                result.Initialize( game, sceneGraph );
            }

            return result;
        }

        /// <summary>
        /// Creates a copy of the specified node, initializes it, and returns it.
        /// </summary>
        /// <param name="node">Node to copy.</param>
        /// <param name="game"></param>
        /// <param name="sceneGraph"></param>
        /// <returns></returns>
        public static INode CreateCopy( INode node, Game game, SceneGraph sceneGraph )
        {
            INode result = null;

            // Custom factories are tried before the built-in types here, the reverse of
            // CreateNodeFromContentItem, so a factory can override copying of a built-in node
            // type.
            int factoryCount = sm_customFactories.Count;
            for ( int i = 0; i < factoryCount; i++ )
            {
                result = sm_customFactories[ i ].CreateCopy( node, game, sceneGraph );
                if ( result != null )
                    break;
            }

            if ( result != null )
            {
                SetupINodeCommon( ref result, node );
                result.Initialize( game, sceneGraph );
                return result;
            }

            // These checks use is in a fixed order, so a subclass is copied as the first base type
            // it matches. Any extra fields on that subclass are lost.
            if ( node is LightNode )
            {
                var light = node as LightNode;
                result = new LightNode()
                {
                    Color = light.Color,
                    Radius = light.Radius,
                    Falloff = light.Falloff,
                };
            }
            else if ( node is ModelNode )
            {
                var model = node as ModelNode;
                result = new ModelNode()
                {
                    ModelID = model.ModelID,
                };
            }
            else if ( node is ParticleEmitterNode )
            {
                var pe = node as ParticleEmitterNode;
                result = new ParticleEmitterNode()
                {
                    ParticleSettingsID = pe.ParticleSettingsID,
                };
            }
            else if ( node is CollisionSphereNode )
            {
                var sphere = node as CollisionSphereNode;
                result = new CollisionSphereNode()
                {
                    Radius = sphere.Radius
                };
            }
            else if ( node is CollisionPlaneNode )
            {
                // Planes and boxes are created with default settings; nothing beyond the common
                // fields is copied for them.
                result = new CollisionPlaneNode();
            }
            else if ( node is CollisionBoxNode )
            {
                result = new CollisionBoxNode();
            }
            else if ( node is AudioNode )
            {
                var audio = node as AudioNode;
                result = new AudioNode()
                {
                    SoundID = audio.SoundID
                };
            }
            else if ( node is EffectNode )
            {
                var effect = node as EffectNode;
                result = new EffectNode()
                {
                    GameEffectID = effect.GameEffectID
                };
            }

            if ( result != null )
            {
                SetupINodeCommon( ref result, node );
                result.Initialize( game, sceneGraph );
            }

            return result;

        }

#endregion
    }
}
