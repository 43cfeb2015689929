/*
 * Combines a list of materials, named by ID and resolved through a MaterialManager, into one
 * material that gives each mesh part of a model the submaterial whose index the part's Tag holds.
 * Initialize must run first. It fills the resolved list from the IDs and builds the black material
 * that AssignToModel uses for non-IGlowable parts while glow is on. Technique, criteria, update
 * and glow calls are forwarded to every submaterial in list order. The glow flag is only read
 * during AssignToModel, so toggling glow does not change parts that were already assigned.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common;
using Microsoft.Xna.Framework;
using System.ComponentModel;
using System.Xml.Serialization;

namespace EngineCore.Rendering.Materials
{
    public class CompositeMaterial : IMaterial, IGlowable
    {
        /// <summary>
        /// Serialized IDs; a position in this list is the index that a mesh part's Tag refers to.
        /// </summary>
        private List<string> m_materialIDs;
        /// <summary>
        /// Resolved materials, rebuilt by Initialize, with one entry per entry of m_materialIDs in
        /// the same order.
        /// </summary>
        private List<IMaterial> m_materials;

        [Category("Common")]
        [XmlArray("Materials")]
        [XmlArrayItem("ID")]
        public List<string> MaterialIDs
        {
            get
            {
                return m_materialIDs;
            }
            set { }
        }

        [XmlIgnore]
        [Browsable(false)]
        public List<IMaterial> Materials
        {
            get
            {
                return m_materials;
            }
            set { }
        }

        public CompositeMaterial()
            : base()
        {
            m_materials = new List<IMaterial>();
            m_materialIDs = new List<string>();
        }

        #region IMaterial realization
        public override void PushTechnique()
        {
            foreach (IMaterial material in m_materials)
                material.PushTechnique();
        }

        public override void PopTechnique()
        {
            foreach (IMaterial material in m_materials)
                material.PopTechnique();
        }

        public override void SetTechniqueByName(string name)
        {
            foreach (IMaterial material in m_materials)
                material.SetTechniqueByName(name);
        }

        /// <summary>
        /// Returns true as soon as any submaterial matches; an empty list gives false.
        /// </summary>
        public override bool CheckCriteria(MaterialCriteria criteria)
        {
            foreach (IMaterial material in m_materials)
            {
                if (material.CheckCriteria(criteria))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only logs a warning and leaves the part's effect unchanged; assignment of this material
        /// goes through AssignToModel.
        /// </summary>
        public override void AssignToMeshPart(Microsoft.Xna.Framework.Graphics.ModelMeshPart part, bool skinned)
        {
            GameLog.WriteLine(LogLevel.Warning, "Composite material cannot be assigned to model rart");
        }

        public override void AssignToModel(Microsoft.Xna.Framework.Graphics.Model model, bool skinned)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    IMaterial materialPart = null;
                    // A Tag that is not a byte makes materialIndex null, so .Value throws, and an
                    // index past the end of the list throws too; both cases land in the catch and
                    // the part gets the error material. Example: with three IDs, Tag (byte)2 picks
                    // the third material and Tag (byte)5 falls back.
                    try
                    {
                        byte? materialIndex = part.Tag as byte?;
                        materialPart = m_materials[materialIndex.Value];
                    }
                    catch (Exception)
                    {
                        materialPart = null;
                    }
                    if (materialPart == null)
                        Config.ErrorModelMaterial.AssignToMeshPart(part, skinned);
                    else if (m_glowEnabled && !(materialPart is IGlowable))
                        m_blackMaterial.AssignToMeshPart(part, skinned);
                    else
                        materialPart.AssignToMeshPart(part, skinned);
                }
            }
        }

        /// <summary>
        /// IDs that are not found are logged and take the error material in their place, so every
        /// later material keeps the index its Tag values name.
        /// </summary>
        public override void Initialize(Game game, MaterialManager materialManager)
        {
            // Clearing first keeps repeated Initialize calls from appending a second copy of the
            // list.
            m_materials.Clear();
            foreach (string materialId in m_materialIDs)
            {
                IMaterial material = materialManager.GetMaterialByName(materialId);
                if (material == null)
                    GameLog.WriteLine(LogLevel.Error, "Missing material with id '" + materialId + "'");
                m_materials.Add(material ?? Config.ErrorModelMaterial);
            }

            // Black diffuse, ambient and global ambient with zero specular and no textures, used
            // in place of the materials of non-glowing parts.
            m_blackMaterial = new BasicMaterial();
            m_blackMaterial.DiffuseTexture = null;
            m_blackMaterial.DiffuseTexturePath = null;
            m_blackMaterial.SpecularIntensity = 0f;
            m_blackMaterial.SpecularPower = 0f;
            m_blackMaterial.MaterialColor = Color.Black;
            m_blackMaterial.GlobalAmbient = Color.Black;
            m_blackMaterial.AmbientColor = Color.Black;
            m_blackMaterial.SpecularTexturePath = null;
            m_blackMaterial.SpecularTexture = null;
            m_blackMaterial.Initialize(game, null);
        }
        #endregion

        #region IGlowable realization
        /// <summary>
        /// Read by AssignToModel and set by the two glow methods below.
        /// </summary>
        private bool m_glowEnabled = false;
        public void EnableGlowTechnique()
        {
            m_glowEnabled = true;
            // Only submaterials that implement IGlowable are switched; the others are left as they
            // are.
            foreach (var item in m_materials)
            {
                if (item is IGlowable)
                {
                    (item as IGlowable).EnableGlowTechnique();
                }
            }
        }

        BasicMaterial m_blackMaterial;

        public override void Update(float delta)
        {
            foreach (var item in m_materials)
            {
                item.Update(delta);
            }
        }

        public void DisableGlowTechnique()
        {
            m_glowEnabled = false;
            foreach (var item in m_materials)
            {
                if (item is IGlowable)
                {
                    (item as IGlowable).DisableGlowTechnique();
                }
            }
        }
        #endregion
    }
}
