/*
 * Treats a canvas as an on/off toggle. The first Button inside it flips the state and runs the
 * optional callback, the first Label holds text, and the first one or two Images show the state.
 * SetOn shows the first image when on and the second when off. The initial state is off, but image
 * visibility is left as loaded until SetOn runs. Canvas.Enabled backs input activity and
 * Canvas.IsVisible backs IsEnabled.
 */
using System.Linq;
using Magic.Gui.Unity.Controls;

namespace DragInput
{
	public class ToggleButton
	{
		private System.Action mCallback;
		private Button mButton;
		private Image mSecondImage;

		private Canvas mCanvas;
		private Image mFirstImage;
		private Label mLabel;
		private bool mIsOn;

		public ToggleButton(Canvas mainControl, System.Action aFunc = null)
		{
			mCallback = aFunc;
			mCanvas = mainControl;

			mButton = mainControl.GetAllControlsByType<Button>().FirstOrDefault();
			mLabel = mainControl.GetAllControlsByType<Label>().FirstOrDefault();
			var aImages = mainControl.GetAllControlsByType<Image>().ToList();
			mFirstImage = aImages[0];
			if (aImages.Count > 1)
			{
				mSecondImage = aImages[1];
			}

			mIsOn = false;
			mButton.OnClick = HandleButtonPressed;
		}

		public bool IsInputActive()
		{
			return mCanvas.Enabled;
		}

		public void SetActive(bool aActive)
		{
			if (mSecondImage != null)
			{
				// Inactive toggles dim both images to half alpha.
				mSecondImage.Color.a = !aActive ? 0.5f : 1f;
			}
			mFirstImage.Color.a = !aActive ? 0.5f : 1f;
			mCanvas.Enabled = aActive;
		}

		public bool IsOn()
		{
			return mIsOn;
		}

		public bool IsEnabled()
		{
			return mCanvas.IsVisible;
		}

		public void SetAlpha(float aAlpha)
		{
			UpdateAlpha(mCanvas, aAlpha);
		}

		public void SetOn(bool aOn)
		{
			mIsOn = aOn;
			// The two images are always shown opposite.
			mFirstImage.IsVisible = mIsOn;
			if (mSecondImage != null)
				mSecondImage.IsVisible = !mIsOn;
		}

		public void SetButtonText(string aText)
		{
			mButton.Text = aText;
		}

		public void SetLabelText(string aText)
		{
			mLabel.Text = aText;
		}

		public void SetEnabled(bool aVisible)
		{
			mCanvas.IsVisible = aVisible;
		}

		private void UpdateAlpha(Control aControl, float aAlpha)
		{
			var aRising = aAlpha > aControl.Color.a;
			// When alpha rises, the image that SetOn hides for the current state stays hidden. A
			// control set to alpha 0 is hidden, and all descendants get the same alpha.
			var aStaysHidden = aRising && ((aControl == mSecondImage && IsOn()) || (aControl == mFirstImage && !IsOn()));
			aControl.Color.a = aAlpha;
			aControl.IsVisible = aAlpha > 0 && !aStaysHidden;
			foreach (var aSubview in aControl.GetSubviews())
			{
				UpdateAlpha(aSubview, aAlpha);
			}
		}

		private void HandleAction()
		{
			SetOn(!mIsOn);
			if (mCallback != null)
			{
				mCallback();
			}
		}

		private void HandleButtonPressed(Button aButton)
		{
			HandleAction();
		}
	}
}
