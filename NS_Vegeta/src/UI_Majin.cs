/*
 * Drives a HUD element that shows whether Majin mode is active. The constructor finds the "Main"
 * panel and the "MajinImage" image under the spawned UI object, Init attaches the MajinHandler
 * that supplies the state, and DrawElement shows or hides the panel and colors the image.
 * AddMajinUIElement spawns the prefab in the bottom-left HUD cluster and registers it with the
 * UIManager.
 */
using RoR2;
using RoR2.CharacterSpeech;
using EntityStates;
using NS_KingModUtilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
namespace NS_Vegeta
{
    public class UI_Majin : UI_Element
    {
        public UI_Majin(GameObject newUIGO)
        {
            this.m_uiGO = newUIGO;
            m_main = MainPlugin.FindTransformRecursive(this.m_uiGO.transform, "Main").GetComponent<RectTransform>();
            m_majinImage = MainPlugin.FindTransformRecursive(this.m_uiGO.transform, "MajinImage").GetComponent<Image>();
        }

        /// <summary>
        /// Must be called before drawing: without a parent, ValidateElement fails and DrawElement
        /// does nothing.
        /// </summary>
        public bool Init(MajinHandler newParent)
        {
            this.m_parent = newParent;
            return base.InternalInit();
        }

        public override bool ValidateElement()
        {
            if (this.m_parent == null)
            {
                return false;
            }
            return true;
        }

        public override void DrawElement()
        {
            if (!this.ValidateElement())
            {
                return;
            }
            // The panel is visible only while Majin mode is active. The red pulse runs only when
            // mode debuffs are also enabled, otherwise the image stays black.
            this.m_main.gameObject.SetActive(m_parent.GetMajinModeActive());
            if (m_parent.GetMajinModeActive() && !m_parent.GetsMajinDebuffsDisabled())
            {
                //red flash
                m_redLerpTime = Mathf.Lerp(m_redLerpTime, m_redTargetlerpTime, Time.deltaTime * 0.5f);
                if (m_redLerpTime > 0.9f)
                {
                    m_redTargetlerpTime = 0f;
                }
                else if (m_redLerpTime < 0.1f)
                {
                    m_redTargetlerpTime = 1f;
                }
                this.m_majinImage.color = new Color(m_redLerpTime, 0f, 0f, 1f);
            }
            else
            {
                this.m_majinImage.color = new Color(0f, 0f, 0f, 1f);
            }
        }

        /// <summary>
        /// Only the bottom-left cluster is used, and the element is skewed to the left. The other
        /// two transforms are accepted but not read here.
        /// </summary>
        public static void AddMajinUIElement(Transform bottomLeftCluster_Transform, Transform bottomRightCluster_Transform, Transform barRoots_Transform)
        {
            UIManager.Get().AddUIElement(new UI_Majin(UIManager.CreateUIElement(bottomLeftCluster_Transform, VegetaAssets.MajinUIGO, EHUDSkew.Left)));
        }

        private MajinHandler m_parent;
        private Image m_majinImage;
        private RectTransform m_main;

        private float m_redLerpTime;
        private float m_redTargetlerpTime;
    }
}
