/*
 * Plain data holders describe cross-promotion content: about-us, newsletter and rate-us blocks,
 * product categories, promo and news pages, pop-up messages, a rate-app prompt and a splash. The
 * classes hold data only; none has methods or logic. Most fields are readonly and set once, while
 * the byte[] fields and the category product list stay writable so they can be filled after the
 * object exists.
 */
using DRATEREX.CrossPromotion;

using System.Collections.Generic;
using UnityEngine;

namespace DRATEREX.CrossPromotion.Data
{
    /// <summary>
    /// Button text and colour plus front and background image references; each image string has a
    /// writable byte[] partner for its image data.
    /// </summary>
    public class CPDataAboutUsBlock
    {
        public readonly string buttonText;
        public readonly string frontImage;
        public byte[] frontSprite;
        public readonly Color32 buttonColor;
        public readonly string bgImage;
        public byte[] bgSprite;
    }

    /// <summary>
    /// Inherits every button and image field from the about-us block and adds a newsletter title,
    /// link and description.
    /// </summary>
    public class CPDataNewsletterBlock : CPDataAboutUsBlock
    {
        public readonly string newsletterTitle;
        public readonly string urlNewsletter;
        public readonly string newsletterDescription;
    }

    /// <summary>
    /// Inherits the about-us button and image fields and adds a rate-us link, title and
    /// description.
    /// </summary>
    public class CPDataRateUsBlock : CPDataAboutUsBlock
    {
        public readonly string urlRateUs;
        public readonly string rateUsDescription;
        public readonly string rateUsTitle;
    }

    public class CPDataLearnMoreAboutBlock
    {
        public readonly string learnMoreAboutUsURL;
        public readonly string learnMoreAboutUsDescription;
        public readonly string learnMoreAboutUsButtonText;
        public readonly string learnMoreAboutUsTitle;
    }

    public class CPDataCategory
    {
        /// <summary>
        /// Category identifiers are floats, matching the float gameId on products.
        /// </summary>
        public readonly float categoryId;
        /// <summary>
        /// Created empty by the constructor rather than left null, so products can be added right
        /// away.
        /// </summary>
        public List<CPDataProduct> categoryProducts;

        public CPDataCategory(float categoryId)
        {
            this.categoryId = categoryId;

            categoryProducts = new List<CPDataProduct>();
        }
    }

    public class CPDataProduct
    {
        public readonly float gameId;
        public readonly string title;
        public readonly string description;
        public readonly string image;
        public readonly string videoUrl;
        public readonly string buttonText;
        public readonly string buttonUrl;
        public readonly bool promoBar;
        public readonly string promoBarText;
        /// <summary>
        /// Kept as a string, unlike the Color32 buttonColor on blocks; nothing here parses it.
        /// </summary>
        public readonly string promoBarColor;

        /// <summary>
        /// Copies each argument unchanged into its readonly field; no argument is validated or
        /// checked for null.
        /// </summary>
        public CPDataProduct(float gameId, string title, string description, string image, string videoUrl, string buttonText, string buttonUrl, bool promoBar, string promoBarText, string promoBarColor)
        {
            this.gameId = gameId;
            this.title = title;
            this.description = description;
            this.image = image;
            this.videoUrl = videoUrl;
            this.buttonText = buttonText;
            this.buttonUrl = buttonUrl;
            this.promoBar = promoBar;
            this.promoBarText = promoBarText;
            this.promoBarColor = promoBarColor;
        }
    }

    public class CPDataPromoPage
    {
        public readonly string promoPageUrl;
        /// <summary>
        /// Uses the same pop-up message type as the news page.
        /// </summary>
        public readonly CPDataPopUpMsg popUpMsg;
        public readonly string promoImageUrl;
        public byte[] promoSprite;
    }

    public class CPDataNewsPage
    {
        public readonly CPDataPopUpMsg popUpMsg;
        public readonly string newsPageURL;
        public readonly string newsPageImageUrl;
        public readonly string buttonText;
        public byte[] newsPageSprite;
    }
}

namespace DRATEREX.CrossPromotion
{
    /// <summary>
    /// Declared in the parent namespace, yet used by both page classes.
    /// </summary>
    public class CPDataPopUpMsg
    {
        public readonly string image;
        public byte[] imageSprite;
        public readonly bool hide;
        public readonly string text;
    }
}

namespace DRATEREX.CrossPromotion.Data
{
    public class CPDataRateApp
    {
        public readonly string title;
        public readonly string description;
        public readonly string buttonText;
        public readonly string buttonUrl;

        /// <summary>
        /// Stores the four strings as given, with no checks.
        /// </summary>
        public CPDataRateApp(string title, string description, string buttonText, string buttonUrl)
        {
            this.title = title;
            this.description = description;
            this.buttonText = buttonText;
            this.buttonUrl = buttonUrl;
        }
    }

    public class CPDataSplash
    {
        public readonly string image;
        public readonly string text;

        public CPDataSplash(string image, string text)
        {
            this.image = image;
            this.text = text;
        }
    }
}
