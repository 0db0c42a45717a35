/*
 * Scales the GUI canvas to the screen. The scale factor is the smaller of the width and height
 * ratios against a reference resolution, multiplied by GuiScale. It is applied at Start and again
 * whenever GuiScale is set.
 */
using System.Threading;
using UnityEngine;

namespace Assets.UI
{
	public class ScreenResolutionManager : MonoBehaviour
	{
		[SerializeField]
		[Tooltip("Reference resolution (for which resolution was GUI made).")]
		private Vector2 _ReferenceResolution = new Vector2(800.0f, 600.0f);
		[Tooltip("Scale of reference gui. Use it in order to make GUI bigger / smaller.")]
		[SerializeField]
		private float _GuiScale = 1.0f;

		public float GuiScale
		{
			get { return _GuiScale; }
			set
			{
				_GuiScale = value;
				ScaleUpdate();
			}
		}

		protected void Start()
		{
			SetNewResolution(Screen.width, Screen.height);
		}

		/// <summary>
		/// The width and height arguments are not read, because ScaleUpdate takes the size from
		/// Screen directly.
		/// </summary>
		protected void SetNewResolution(int width, int height)
		{
			ScaleUpdate();
		}

		protected void ScaleUpdate()
		{
			float currentScreenWidth = Screen.width;
			float currentScreenHeight = Screen.height;

			float scaleFactorWidth = currentScreenWidth / _ReferenceResolution.x;
			float scaleFactorHeigth = currentScreenHeight / _ReferenceResolution.y;
			try
			{
				// For a 1600x900 screen against an 800x600 reference, the ratios are 2 and 1.5.
				// The minimum, 1.5, times GuiScale 1 gives a scale of 1.5, which keeps the whole
				// reference layout on screen.
				Assets.Game.World.Gui.Canvas.GetComponent<Canvas>().scaleFactor = Mathf.Min(scaleFactorWidth, scaleFactorHeigth) * GuiScale;
			}
			catch
			{
				// If the first attempt throws, the thread blocks for 200 ms and retries once. A
				// second failure is ignored, and the scale is left as it was.
				Thread.Sleep(200);
				try
				{
					Assets.Game.World.Gui.Canvas.GetComponent<Canvas>().scaleFactor = Mathf.Min(scaleFactorWidth, scaleFactorHeigth) * GuiScale;
				}
				catch
				{
				}
			}
		}
	}
}
