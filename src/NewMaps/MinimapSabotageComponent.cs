/*
 * Drives the minimap icon for a sabotage object: Init tints the icon and hides its up and down
 * arrows, then each frame Update shows the up arrow when the object is more than 3.5 units above
 * the viewed player, or the down arrow when it is more than 3.5 below. Init must run before
 * Update, which reads the arrow images that Init looks up.
 */
using Fusion;
using UnityEngine;
using UnityEngine.UI;

namespace LycansNewRoles.NewMaps
{
	public class MinimapSabotageComponent : MonoBehaviour
	{
		public static GameObject MinimapSabotagePrefab;

		public GameObject AssociatedSabotageObject;

		private Image _imageUp;
		private Image _imageDown;

        /// <summary>
        /// Needs child objects named "MinimapUp" and "MinimapDown" on this icon.
        /// </summary>
        public void Init(GameObject associatedSabotageObject, Color color)
		{
			AssociatedSabotageObject = associatedSabotageObject;

            GetComponent<Image>().color = color;

            _imageUp = transform.Find("MinimapUp").gameObject.GetComponent<Image>();
            _imageUp.enabled = false;

            _imageDown = transform.Find("MinimapDown").gameObject.GetComponent<Image>();
            _imageDown.enabled = false;
        }
	
		private void Update()
		{
			// While the minimap is inactive or the map turns arrows off, the arrows keep whatever
			// state they last had.
			if (Plugin.Minimap.State == MinimapComponent.MinimapState.Inactive ||
				!BalancingValues.ShowMinimapArrowsOnMap(GameManager.Instance.MapID))
			{
				return;
			}
			// Heights are compared against the player the local camera is viewing, who may not be
			// the local player.
			var player = PlayerCustomRegistry.GetPlayer(PlayerController.Local.LocalCameraHandler.PovPlayer.Ref);

			// For example, object at y=10 and player at y=5: 10 > 8.5, so only the up arrow shows;
			// within 3.5 either way, both arrows hide.
			if (AssociatedSabotageObject.transform.position.y > player.PlayerController.transform.position.y + 3.5f)
			{
				_imageUp.enabled = true;
				_imageDown.enabled = false;
			}
			else if (AssociatedSabotageObject.transform.position.y < player.PlayerController.transform.position.y - 3.5f)
			{
				_imageUp.enabled = false;
				_imageDown.enabled = true;
			}
			else
			{
				_imageUp.enabled = false;
				_imageDown.enabled = false;
			}
		}
	}
}
