/*
 * Holds a scene's nodes and drives their per-frame update and rendering. Nodes enter either
 * through Initialize, which activates the nodes already in SerializableNodes, or through AddNode.
 * Both paths index each node in the flat node list, in a per-type dictionary keyed by GetNodeType,
 * and in the light or collision list. Update steps physics (outside editor mode), then the camera,
 * then each node, and removes flagged nodes only after the loop. Render culls against the active
 * camera's frustum into draw-order buckets, optionally fills a half-size glow target, then rebinds
 * the earlier targets and draws the visible nodes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using EngineCore.Scene.Nodes;
using EngineCore.Rendering.Materials;
using EngineCore.Common.Cameras;
using JigLibX.Physics;
using EngineCore.Common.Resources;

namespace EngineCore.Scene
{
    public class SceneGraph : IDisposable
    {
        /// <summary>
        /// Set only by Initialize; it supplies the graphics device and is passed to each node's
        /// Initialize and Deinitialize.
        /// </summary>
        Game m_game = null;

        IGameCamera m_activeCamera;
        /// <summary>
        /// Every active node in insertion order; AddNode names ordinary nodes by their index here,
        /// and Update, the queries and culling all scan this list.
        /// </summary>
        List<INode> m_nodes = new List<INode>();
        /// <summary>
        /// Passed whole to CheckLights on every rendered node; a light's position in this list
        /// becomes the number in its name.
        /// </summary>
        List<LightNode> m_lights = new List<LightNode>();
        /// <summary>
        /// A node that is both a LightNode and an ICollisionNode lands only in the light list,
        /// because the light test runs first.
        /// </summary>
        List<ICollisionNode> m_collisionNodes = new List<ICollisionNode>();

        /// <summary>
        /// What XmlNodes exposes for XML; Initialize activates these, and Clear leaves them in
        /// place so a later Initialize can rebuild from them.
        /// </summary>
        List<INode> m_serializableNodes = new List<INode>();
        /// <summary>
        /// Scratch list, cleared and refilled by each Update.
        /// </summary>
        List<INode> m_nodesToRemove = new List<INode>();

        /// <summary>
        /// Visible nodes bucketed by DrawOrder and rebuilt by CheckNodes on each Render;
        /// SortedDictionary enumerates keys ascending, so buckets 10 and 0 draw as 0 then 10.
        /// </summary>
        SortedDictionary<int, List<INode>> m_visibleNodes = new SortedDictionary<int, List<INode>>();
        /// <summary>
        /// FindAllNodes hands out these lists themselves, so callers see later additions and
        /// removals, and Clear empties them.
        /// </summary>
        Dictionary<string, List<INode>> m_nodeTypeLists = new Dictionary<string, List<INode>>();

        RenderTarget2D m_glowRenderTarget = null;
        /// <summary>
        /// Configured by Initialize and swapped onto opaque, non-glowing nodes during the glow
        /// pass, so they draw as black and hide glow behind them.
        /// </summary>
        BasicMaterial m_blackMaterial = new BasicMaterial();

        MaterialManager m_materialManager = null;
        ResourceManager m_resourceManager = null;

        /// <summary>
        /// Counts nodes that are invisible or outside the frustum, reset by each CheckNodes.
        /// </summary>
        int m_nodesCulled = 0;
        bool m_fillGlowBuffer = true;
        // Targets bound before the glow pass, bound again for the main pass.
        RenderTargetBinding[] m_sceneTargets;

        [System.Xml.Serialization.XmlIgnore()]
        public RenderTarget2D GlowBuffer
        {
            get { return m_glowRenderTarget; }
            // The setter discards the value; only SetupGlowBuffer replaces the target.
            set { }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public List<LightNode> Lights
        {
            get { return m_lights; }
            set { }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public List<INode> SerializableNodes
        {
            get { return m_serializableNodes; }
            set { }
        }
        /// <summary>
        /// Each read builds a new AbstractXmlList over m_serializableNodes, written as a "Nodes"
        /// element with "Node" items.
        /// </summary>
        [System.Xml.Serialization.XmlArray("Nodes"), System.Xml.Serialization.XmlArrayItem("Node")]
        public EngineCore.Common.Serialization.AbstractXmlList<INode> XmlNodes { get { return new EngineCore.Common.Serialization.AbstractXmlList<INode>(m_serializableNodes); } }

        [System.Xml.Serialization.XmlIgnore()]
        public List<INode> Nodes
        {
            get { return m_nodes; }
            set { }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public IGameCamera ActiveCamera
        {
            get { return m_activeCamera; }
            set { m_activeCamera = value; }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public int NodesCulled
        {
            get { return m_nodesCulled; }
            set { }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public bool FillGlowBuffer
        {
           get { return m_fillGlowBuffer; }
           set { m_fillGlowBuffer = value; }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public MaterialManager MaterialManager
        {
            get { return m_materialManager; }
            set { }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public ResourceManager ResourceManager
        {
            get { return m_resourceManager; }
            set { }
        }

        /// <summary>
        /// Clear deinitializes and unindexes every node before the glow target is freed;
        /// SerializableNodes is not emptied.
        /// </summary>
        public void Dispose()
        {
            Clear();

            if (m_glowRenderTarget != null)
            {
                m_glowRenderTarget.Dispose();
                m_glowRenderTarget = null;
            }
        }

        /// <summary>
        /// Sizes use integer division, so a 1280x720 back buffer gives 640x360 and a width of 1279
        /// gives 639. Format, depth format and multisample count copy the back buffer. The previous
        /// target is disposed first, so this can run again on the same graph.
        /// </summary>
        public void SetupGlowBuffer(Game game)
        {
            PresentationParameters pp = game.GraphicsDevice.PresentationParameters;

            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;

            // Glow buffer is twice smaller
            width /= 2;
            height /= 2;

            SurfaceFormat format = pp.BackBufferFormat;

            if (m_glowRenderTarget != null)
            {
                m_glowRenderTarget.Dispose();
                m_glowRenderTarget = null;
            }

            m_glowRenderTarget = new RenderTarget2D(game.GraphicsDevice, width, height, false, format, pp.DepthStencilFormat, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);

        }

        /// <summary>
        /// The glow target and black material are set up before any node is initialized. Each
        /// serializable node is initialized, then indexed, then told it is placed. Unlike AddNode,
        /// this path renames nothing and raises no NodeAdded.
        /// </summary>
        public void Initialize(Game game, MaterialManager materialManager, ResourceManager resourceManager)
        {
            m_game = game;
            m_materialManager = materialManager;
            m_resourceManager = resourceManager;

            SetupGlowBuffer(game);

            // No textures, zero specular and black for every colour term make this material draw
            // solid black.
            m_blackMaterial.DiffuseTexture = null;
            m_blackMaterial.DiffuseTexturePath = null;
            m_blackMaterial.SpecularIntensity = 0.0f;
            m_blackMaterial.SpecularPower = 0.0f;
            m_blackMaterial.MaterialColor = Color.Black;
            m_blackMaterial.GlobalAmbient = Color.Black;
            m_blackMaterial.AmbientColor = Color.Black;
            m_blackMaterial.SpecularTexturePath = null;
            m_blackMaterial.SpecularTexture = null;
            m_blackMaterial.Initialize(game, null);

            m_lights.Clear();
            m_collisionNodes.Clear();

            for (int i = 0, count = m_serializableNodes.Count; i < count; ++i)
            {
                INode node = m_serializableNodes[i];

                node.Initialize(m_game, this);

                m_nodes.Add(node);

                // The light test comes first, so a node that is both kinds is filed only as a
                // light.
                if (node is LightNode)
                {
                    m_lights.Add(node as LightNode);
                }
                else
                if (node is ICollisionNode)
                {
                    m_collisionNodes.Add(node as ICollisionNode);
                }

                string type = node.GetNodeType();
                // A type seen for the first time gets a new list; later nodes of that type join
                // it.
                if (m_nodeTypeLists.ContainsKey(type))
                    m_nodeTypeLists[type].Add(node);
                else
                {
                    m_nodeTypeLists.Add(type, new List<INode>());
                    m_nodeTypeLists[type].Add(node);
                }

                node.OnNodePlaced();
            }
        }

        /// <summary>
        /// Each node in m_nodes is deinitialized. The inner lists are cleared before their
        /// dictionaries, so lists handed out by FindAllNodes also become empty.
        /// </summary>
        public void Clear()
        {
            m_lights.Clear();

            foreach (INode node in m_nodes)
                node.Deinitialize(m_game);
            foreach (List<INode> list in m_nodeTypeLists.Values)
                list.Clear();
            foreach (List<INode> list in m_visibleNodes.Values)
                list.Clear();

            m_visibleNodes.Clear();
            m_nodeTypeLists.Clear();
            m_collisionNodes.Clear();
            m_nodes.Clear();
            m_nodesToRemove.Clear();
        }

        public event EventHandler NodeAdded;
        public event EventHandler NodeRemoved;

        /// <summary>
        /// Unlike Initialize, this does not call node.Initialize. A null node is ignored. NodeAdded
        /// is raised with the node as sender before OnNodePlaced.
        /// </summary>
        public void AddNode(INode node)
        {
            if (node == null)
                return;

            if (node.NeedToSerialize)
                m_serializableNodes.Add(node);

            m_nodes.Add(node);

            string type = node.GetNodeType();

            if (m_nodeTypeLists.ContainsKey(type))
                m_nodeTypeLists[type].Add(node);
            else
            {
                m_nodeTypeLists.Add(type, new List<INode>());
                m_nodeTypeLists[type].Add(node);
            }

            if (node is LightNode)
            {
                // A light is renamed outright to "Light" plus its index in m_lights, so the third
                // light becomes "Light2".
                node.Name = "Light";
                m_lights.Add(node as LightNode);
                node.Name = node.Name + m_lights.IndexOf(node as LightNode);
            }
            else if (node is ICollisionNode)
            {
                // A collision node named "Box", if it is the first collision node, becomes
                // "Collision_Box0".
                node.Name = "Collision_" + node.Name;
                m_collisionNodes.Add(node as ICollisionNode);
                node.Name = node.Name + m_collisionNodes.IndexOf(node as ICollisionNode);
            }
            else
                node.Name = node.Name + m_nodes.IndexOf(node);

            if(NodeAdded != null)
                NodeAdded(node, EventArgs.Empty);

            node.OnNodePlaced();
        }

        /// <summary>
        /// Removes a node from the scene with event
        /// </summary>
        /// <param name="node">Node to be removed</param>
        public void RemoveNode(INode node)
        {
            // Each List.Remove call is a no-op when the node is absent, so removing a node that is
            // not in the scene only deinitializes it and raises the event.
            if (node == null)
                return;

            string type = node.GetNodeType();
            if (m_nodeTypeLists.ContainsKey(type))
                m_nodeTypeLists[type].Remove(node);

            if (node is LightNode)
                m_lights.Remove(node as LightNode);
            else
                if (node is ICollisionNode)
                    m_collisionNodes.Remove(node as ICollisionNode);

            // remove from serializable nodes
            if(node.NeedToSerialize)
                m_serializableNodes.Remove(node);

            // Set node.NeedToDelete before deinitializing. This way node will not be added back to the m_nodesToRemove list.
            node.NeedToDelete = true;
            node.Deinitialize(m_game);
            // Removal from m_nodes comes after Deinitialize, and NodeRemoved is raised last, once
            // the node is out of every list.
            m_nodes.Remove(node);
 
            if (NodeRemoved != null)
                NodeRemoved(node, EventArgs.Empty);

            node = null;
        }

        /// <summary>
        /// Needs a non-null camera; Render checks this before calling. Each bucket is emptied
        /// before the dictionary, so no stale node survives into this frame.
        /// </summary>
        private void CheckNodes()
        {
            // first clear visible nodes list
            foreach (List<INode> nodes in m_visibleNodes.Values)
            {
                nodes.Clear();
            }

            m_visibleNodes.Clear();

            m_nodesCulled = 0;

            BoundingFrustum frustum = m_activeCamera.GetFrustum();
            foreach (INode node in m_nodes)
            {
                if (!node.IsVisible)
                {
                    m_nodesCulled++;
                    continue;
                }

                BoundingBox nodeBox = node.AABB;
                ContainmentType containment = frustum.Contains(nodeBox);

                // BoundingFrustum.Contains returns Disjoint, Contains or Intersects, so only
                // Disjoint boxes are culled here.
                if (containment != ContainmentType.Intersects && containment != ContainmentType.Contains)
                {
                    m_nodesCulled++;
                    continue;
                }

                // node bounding box intersects bounding frustum, so this node is in frustum and will be rendered

                int drawOrder = node.DrawOrder;

                if (!m_visibleNodes.ContainsKey(drawOrder))
                    m_visibleNodes[drawOrder] = new List<INode>();

                m_visibleNodes[drawOrder].Add(node);
            }
        }

        /// <summary>
        /// Saves the currently bound targets for RenderVisible to restore. DebugDraw is turned off
        /// during the pass and put back at the end. Glow nodes draw with their glow technique,
        /// opaque nodes draw in black, and transparent non-glow nodes are skipped so they do not
        /// block glow.
        /// </summary>
        private void RenderToGlowBuffer()
        {
            bool debugDraw = Common.Config.DebugDraw; // remember debug draw state
            Common.Config.DebugDraw = false; // don't render interface elements

            m_sceneTargets = m_game.GraphicsDevice.GetRenderTargets();
            m_game.GraphicsDevice.SetRenderTarget(m_glowRenderTarget);
            m_game.GraphicsDevice.Clear(Color.Black);
            m_game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            foreach (List<INode> nodes in m_visibleNodes.Values)
            {
                for (int i = 0, count = nodes.Count; i < count; ++i)
                {
                    INode node = nodes[i];
                    if (node.CheckCriteria(NodeCriteria.Glow))
                    {
                        // glow technique for nodes with glow material
                        IGlowable glowMaterial = node.Material as IGlowable;

                        glowMaterial.EnableGlowTechnique();

                        node.Render(m_activeCamera);

                        glowMaterial.DisableGlowTechnique();
                    }
                    else
                    {
                        if (!node.CheckCriteria(NodeCriteria.Transparent))
                        {
                            IMaterial material = node.Material;
                            node.Material = m_blackMaterial;

                            node.Render(m_activeCamera);

                            // The node's own material goes back after the draw, so the main pass
                            // renders it normally.
                            node.Material = material;
                        }
                    }
                }
            }

            Common.Config.DebugDraw = debugDraw;
        }

        private void RenderVisible()
        {
            // The glow pass left its own target bound, so the scene's target (the back buffer or a
            // post-process target) is bound again and cleared before the main pass.
            if (m_fillGlowBuffer)
            {
                m_game.GraphicsDevice.SetRenderTargets(m_sceneTargets);
                m_game.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Color.Black, 1.0f, 0);
            }

            // Buckets come out in ascending DrawOrder. Lights are assigned per node right before
            // its draw. With glow off, drawing goes to whatever target is bound, without a clear.
            foreach (List<INode> nodes in m_visibleNodes.Values)
            {
                for (int i = 0, count = nodes.Count; i < count; ++i)
                {
                    INode node = nodes[i];
                    node.CheckLights(m_lights);
                    node.Render(m_activeCamera);
                }
            }

        }

        /// <summary>
        /// With no camera nothing is culled or drawn, and NodesCulled keeps its previous value.
        /// </summary>
        public void Render()
        {
            if (m_activeCamera == null)
                return;

            // Check nodes in frustum
            CheckNodes();

            // Draw to glow buffer
            if (m_fillGlowBuffer)
                RenderToGlowBuffer();

            RenderVisible();
        }

        /// <summary>
        /// Physics steps by the frame's elapsed seconds only outside editor mode. The camera
        /// updates before the nodes.
        /// </summary>
        public void Update(GameTime gameTime, bool editorMode)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (!editorMode)
                PhysicsSystem.CurrentPhysicsSystem.Integrate(elapsedTime);

            if (m_activeCamera != null)
                m_activeCamera.Update(elapsedTime);

            m_nodesToRemove.Clear();

            // The count is taken once, so nodes added during a node's Update are not updated until
            // the next frame. A flagged node is not updated in the frame it is collected.
            for (int i = 0, count = m_nodes.Count; i < count; ++i)
            {
                INode node = m_nodes[i];
                if (node.NeedToDelete)
                {
                    m_nodesToRemove.Add(node);
                }
                else
                    node.Update(elapsedTime, editorMode);
            }

            // Removal waits until after the loop because RemoveNode changes m_nodes.
            foreach (INode node in m_nodesToRemove)
            {
                RemoveNode(node);
            }
        }

        /// <summary>
        /// Returns true at the first node in m_nodes whose CheckAABBCollision reports a hit, and
        /// false for an empty scene.
        /// </summary>
        public bool CheckCollision(INode toCheck)
        {
            foreach (INode node in m_nodes)
            {
                if (node.CheckAABBCollision(toCheck))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Matches use the names AddNode assigned, such as "Light0". The first match in insertion
        /// order wins, and null means no match.
        /// </summary>
        public INode FindByName(string name)
        {
            foreach (INode node in m_nodes)
            {
                if (node.Name == name)
                    return node;
            }

            return null;
        }

        public Vector3 GetSelectionPoint(int x, int y, float height)
        {
            if (m_activeCamera == null)
                return Vector3.Zero;

            // For a ray from (0,10,0) pointing (0,-1,0) and a height of 2, Intersects gives 8 and
            // the result is (0,2,0). A miss also returns Vector3.Zero, which looks the same as a
            // real hit at the origin.
            Ray ray = m_activeCamera.GetSelectionRay(x, y);

            // Horizontal plane y = height: the normal is +Y and D = -height. A ray parallel to it
            // or pointing away gives Vector3.Zero.
            Plane plane = new Plane(Vector3.UnitY, -height);

            float? distance = ray.Intersects(plane);

            if (distance.HasValue)
            {
                return ray.Position + ray.Direction * distance.Value;
            }

            return Vector3.Zero;
        }

        /// <summary>
        /// Bounding box check - SLOW!
        /// </summary>
        public INode SelectNode(int x, int y)
        {
            if (m_activeCamera == null)
                return null;

            Ray ray = m_activeCamera.GetSelectionRay(x, y);
            INode result = null;
            float minDist = float.MaxValue;
            for (int i = 0; i < m_nodes.Count; i++)
            {
                INode node = m_nodes[i];

                BoundingBox box = node.AABB;

                if (ray.Intersects(box).HasValue)
                {
                    float dist = node.GetDistanceSquared(ray);

                    if (dist < minDist)
                    {
                        minDist = dist;
                        result = node;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Bounding box check of nodes of the given type
        /// </summary>
        public INode SelectNodeFast(int x, int y, string nodeType)
        {
            if (m_activeCamera == null)
                return null;

            Ray ray = m_activeCamera.GetSelectionRay(x, y);
            INode result = null;
            float minDist = float.MaxValue;

            foreach (INode node in m_nodes)
            {
                if (node.GetNodeType() != nodeType)
                    continue;

                BoundingBox box = node.AABB;

                float? dist = ray.Intersects(box);

                if (dist.HasValue)
                {
                    float distSq = (float)dist * (float)dist;

                    if (distSq < minDist)
                    {
                        minDist = distSq;
                        result = node;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Get all nodes of type within given radius
        /// </summary>
        /// <param name="position">Source position</param>
        /// <param name="radius">Search radius</param>
        /// <param name="type">Type of nodes to search</param>
        public List<INode> FindInRadius(Vector3 position, float radius, string type)
        {
            List<INode> result = new List<INode>();

            foreach (INode node in m_nodes)
            {
                if (node.GetNodeType() != type)
                    continue;
              
                Vector3 dir = node.Position - position;

                if (dir.LengthSquared() < radius * radius)
                    result.Add(node);
            }

            return result;
        }

        /// <summary>
        /// Reads only the per-type index and skips the node itself. An unknown type returns a new
        /// empty list.
        /// </summary>
        public List<INode> FindInRadius(INode node, float radius, string type)
        {
            List<INode> nodesOfType = null;

            if(!m_nodeTypeLists.TryGetValue(type, out nodesOfType))
                       return new List<INode>();

            List<INode> result = new List<INode>();

            Vector3 position = node.Position;

            float squareRadius = radius * radius;

            for (int i = 0, count = nodesOfType.Count; i < count; ++i)
            {
                INode current = nodesOfType[i];
                if (current == node)
                    continue;

                if((current.Position - position).LengthSquared() < squareRadius)
                    result.Add(current);
            }

            return result;
        }

        /// <summary>
        /// For a known type this returns the live index list, so changing it changes the graph's
        /// index. An unknown type gets a fresh list with no link to the graph.
        /// </summary>
        public List<INode> FindAllNodes(string type)
        {
            if(m_nodeTypeLists.ContainsKey(type))
                return m_nodeTypeLists[type];

            return new List<INode>();
        }

        /// <summary>
        /// Finds the closest node of type in the specified radius
        /// </summary>
        /// <param name="node">Node to check radius from</param>
        /// <param name="radius">Radius to check in</param>
        /// <param name="type">Type of nodes to check</param>
        public INode FindClosestNode(INode node, float radius, string type)
        {
            if (m_nodeTypeLists.ContainsKey(type))
            {
                // Loop through nodes of type
                INode result = null;
                float squareRadius = radius * radius;

                foreach (INode foundNode in m_nodeTypeLists[type])
                {
                    if (foundNode == node)
                        continue;

                    Vector3 dir = foundNode.Position - node.Position;

                    if (dir.LengthSquared() < squareRadius)
                    {
                        result = foundNode;

                        // Store radius
                        squareRadius = dir.LengthSquared();
                    }
                }

                return result;
            }

            return null;
        }
    }
}
