/*
 * Holds a list of animation controllers read from XML and picks one of them, by name, as the
 * output of the tree. The XML serializer adds controllers through XmlControllers. Setting
 * OutputControllerName looks the name up in the controllers present at that moment and logs an
 * error if none matches. Initialize gives the skinning data and the tree itself to every
 * controller. Update and GetTransform then call only the output controller, and without one they
 * do nothing or return the identity transform.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using EngineCore.Common.Serialization;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using EngineCore.Common;

namespace EngineCore.Skinning.AnimTree {
    // Represents a network of anim controllers in which the one controller gets information and 
    // rotation/position/scale after it has processed it's children and so on.

    public class AnimTree {        
        /// <summary>
        /// Filled only by the XML serializer, through XmlControllers, which adds each item to this
        /// list.
        /// </summary>
        private List<IAnimationController> m_controllers;        
        /// <summary>
        /// Resolved from m_outputControllerName when that name is set; stays null if no controller
        /// had the name at that moment.
        /// </summary>
        private IAnimationController m_outputController;
        private string m_outputControllerName;

        [XmlIgnore]
        public List<IAnimationController> Controllers {
            get { return m_controllers; }
            // Setter is empty, so the list is never replaced; XML fills it through XmlControllers.
            set { }
        }
        [XmlArray("Controllers"), XmlArrayItem("Controller")]
        public AbstractXmlList<IAnimationController> XmlControllers { get { return new AbstractXmlList<IAnimationController>(m_controllers); } }
        
        [XmlElement("OutputController")]
        public string OutputControllerName {
            get { return m_outputControllerName; }
            // The lookup happens only here, at assignment, and is never retried, so a name set
            // before its controller is added leaves the output controller null.
            set { m_outputControllerName = value; TrySetOutputController(value); }
        }

        [XmlIgnore]
        public IAnimationController OutputController {
            get { return m_outputController; }
            // Setter does nothing: the output controller changes only through
            // OutputControllerName.
            set { }
        }
        
        public AnimTree() {
            m_controllers = new List<IAnimationController>();
            m_outputController = null;
            m_outputControllerName = null;
        }

        private void TrySetOutputController(string name) {
            m_outputController = GetController(name);
            if (m_outputController == null) {
                GameLog.WriteLine(LogLevel.Error, "AnimTree: Can't find output animation controller with name '" + name + "'");                
            }            
        }

        /// <summary>
        /// Linear scan with ordinal, case-sensitive string equality; if names repeat, the first one
        /// in list order wins; returns null when nothing matches.
        /// </summary>
        public IAnimationController GetController(string name) {
            foreach (IAnimationController controller in m_controllers) {
                if (controller.Name == name) {
                    return controller;
                }
            }
            return null;
        }

        /// <summary>
        /// Every controller is initialized, not only the output one, and each one receives this
        /// tree along with the skinning data.
        /// </summary>
        public void Initialize(SkinningData skinningData) { 
            foreach (IAnimationController controller in m_controllers) {
                controller.Initialize(skinningData, this);
            }
        }

        public void Update(float delta) {
            if (m_outputController != null) {
                m_outputController.Update(delta);
            }
        }

        /// <summary>
        /// The identity defaults (unit scale, no rotation, no translation) are returned unchanged
        /// when there is no output controller; otherwise the controller's out parameters overwrite
        /// all three.
        /// </summary>
        public void GetTransform(int id,  out Vector3 scale, out Quaternion rotation, out Vector3 translation) {
            scale = Vector3.One;
            rotation = Quaternion.Identity;
            translation = Vector3.Zero;
            if (m_outputController != null) {
                m_outputController.GetTransform(id, out scale, out rotation, out translation);
            }
        }
    }
}
