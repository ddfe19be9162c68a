using DRATEREX.CrossPromotion.Core;
using UnityEngine;

namespace DRATEREX.CrossPromotion
{
    /// <summary>
    /// The cross-promotion button of the CPMain scene. While no such scene is loaded, the calls
    /// do nothing.
    /// </summary>
    public class CPController : MonoBehaviour
    {
        private static CPController instance;

        [SerializeField]
        private Animator animator;

        private AnimationType current;

        public static void AnimateCrossPromotionIn()
        {
            Animate(AnimationType.IN);
        }

        public static void AnimateCrossPromotionOut()
        {
            Animate(AnimationType.OUT);
        }

        /// <summary>
        /// Sets the animator trigger "IN" or "OUT", once per change of direction.
        /// </summary>
        private static void Animate(AnimationType type)
        {
            if (instance == null || instance.current == type)
            {
                return;
            }

            instance.current = type;
            instance.animator.SetTrigger(type.ToString());
        }

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
