/*
 * Stands in for the player's detached hand in the scene: it loads a collision model, starts hidden
 * and out of collisions, and offers a Reattach action that reattaches the hand on both the player
 * and the hand object.
 */
using Microsoft.Xna.Framework;
using XEngine.Framework.Graphics;

namespace Nonsentience
{
    public class HandSwapableModel : SwapableModel
    {
        const float reattachDistance = 1f;

        PlayerCharacterHand hand;

        public HandSwapableModel(PlayerCharacterHand hand)
            : base(@"Models\Delta\DeltaHandCollision")
        {
            this.hand = hand;
            OverlayName = "Hand";
            IsUsedInCollisions = false;
            IsVisible = false;
        }

        #region Implementation of ICharacterInteractable

       
        public override string GetActionName()
        {
            return "Reattach";
        }

       
        public override bool CanPerformAction(PlayerCharacter player)
        {
            // Distance is measured to AbsolutePosition and compared inclusively, so a player
            // exactly one unit away can still reattach.
            return Vector3.Distance(player.Position, AbsolutePosition) <= reattachDistance;
        }

       
        public override void PerformAction(PlayerCharacter player)
        {
            player.ReattachHand();
            hand.ReattachHand();
        }
        #endregion
    }
}
