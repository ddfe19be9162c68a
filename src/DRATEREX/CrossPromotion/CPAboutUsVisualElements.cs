/*
 * Serializable groups of Unity UI references, each bundling the texts, images and objects of one
 * section of an about-us screen: a connect block with a panel and template for social media
 * buttons, a learn-more block, a shared block base with button and image parts, two blocks
 * extending that base with title and description texts, and a footer. Being serializable, their
 * fields show in the inspector when a component holds them as fields.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DRATEREX.CrossPromotion
{
    [System.Serializable]
    public class CPAboutUSConnectWithPandaBlockVisual
    {
        public Text privacyPolicyText;
        public Text supportText;
        public Text informationText;
        public Text conectWithPandaTitle;
        public Text conectWithPandaDescription;
        public Transform panelForSocialMediaButtons;
        public GameObject defaultSocialMediaButton;
        /// <summary>
        /// Starts as an empty list, so items can be added without a null check; hidden from the
        /// inspector.
        /// </summary>
        [HideInInspector] public List<GameObject> socialLinks = new List<GameObject>();
    }

    [System.Serializable]
    public class CPAbaoutUSLearnMoreAboutZenleTixBlockVisual
    {
        public Text learnMoreAboutUsTitle;
        public Text learnMoreAboutUsDescription;
        public Text learnMoreAboutUsButtonTxt;
        public Text learnMoreAboutUsButtonURL;
    }

    [System.Serializable]
    public class CPAbaoutUSBlockVisual
    {
        public GameObject BlockObject;
        public Text buttonText;
        public Image frontImage;
        public Image buttonColor;
        public Image bgImage;
    }

    /// <summary>
    /// Inherits the block object, button text and the three images from the base block visual, so
    /// one base field list serves both derived blocks.
    /// </summary>
    [System.Serializable]
    public class CPVisualNewsletterBlock : CPAbaoutUSBlockVisual
    {
        public AboutUsBlockType aboutUsBlockType;
        public Text newsletterTitle;
        public Text newsletterDescription;
    }

    [System.Serializable]
    public class CPDataRateUsBlock : CPAbaoutUSBlockVisual
    {
        public Text rateDescription;
        public Text rateUsTitle;
    }

    [System.Serializable]
    public class CPAbaoutUSFooterVisual
    {
        public Text footerText;
        /// <summary>
        /// A list, so one footer colour can be applied to any number of background images.
        /// </summary>
        public List<Image> footerBGColor;
    }
}
