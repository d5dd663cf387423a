/*
 * Runs an avatar customization screen. A staged coroutine loads a GUI layout and a 3D skier scene
 * and clones the skier model. The user then picks variations for each feature, dress colors,
 * gender and a starting number, previews them on the clone, and the result is saved to avatar
 * preferences and the profile. Each editable feature is an AvatarFeatureDescriptor whose delegates
 * decide how its chooser opens, how a value is applied, how it is randomized and what happens on
 * close; AvatarItem wraps one cloned thumbnail in the swipeable variation pages. Edits go into
 * CurrentConfig, SavedConfig holds the snapshot used on cancel, and RefreshCountdown delays
 * applying the appearance until a later CommitChanges call. RefreshAfterLoad commits and saves
 * only after loading has finished, and OnExit restores the cameras and lights that were switched
 * off for the preview.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Appearance;
using CustomAvatar;
using DragInput;
using Game;
using K;
using Magic.Game.Common.User;
using Magic.Game.XmlLib;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using RaceControls;
using UnityEngine;
using Utilities;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public partial class StateGameAvatar : State
{
	/// <summary>
	/// Bundles what the screen needs to edit one feature: the model feature found on the
	/// customizer, its chooser canvases and open button, and delegates that are invoked at fixed
	/// points. These are BeforeOpened when opening, SwitchTo when a value is picked or loaded,
	/// Randomize from the randomize button, OnClosed on OK or cancel, and AfterSetup for each
	/// thumbnail. Callers that check for null skip a step whose delegate is unset.
	/// </summary>
	[ObfuscatorSkipType(Fields = true, Properties = true, Methods = true)]
	protected class AvatarFeatureDescriptor
	{
		public delegate void AfterSetupBehaviour(AvatarFeatureDescriptor descriptor, AvatarItem item);

		public delegate void AvatarItemChangedValue(Button button);

		public delegate void BeforeCanvasOpened(AvatarFeatureDescriptor descriptor);

		public delegate void OnCanvasClosed(AvatarFeatureDescriptor descriptor, bool cancel);

		/// <summary>
		/// canChooseAnything true lets RandomizeVariation pick any index below NumVariations; false
		/// limits it to RandomlySelectableVariations.
		/// </summary>
		public delegate void Randomizer(AvatarFeatureDescriptor descriptor, bool canChooseAnything);

		/// <summary>
		/// newValue is an int variation for most features and a Color for the two dress colors, so
		/// each SwitchTo implementation casts it to the type its feature stores.
		/// </summary>
		public delegate void SwitchToObject(AvatarFeatureDescriptor descriptor, object newValue);

		public AvatarFeature Feature;

		/// <summary>
		/// Built with featureId.ToString(string.Empty) and used in thumbnail image paths and in
		/// control ids such as "CanvasContent" + Prefix + variation.
		/// </summary>
		public string Prefix;

		public FeatureId FeatureId;

		public BeforeCanvasOpened BeforeOpened;

		/// <summary>
		/// MainCanvas is shown when the feature opens. The optional SecondaryCanvas is a companion
		/// panel; while this feature is open, RandomizeAll also randomizes the descriptors whose
		/// MainCanvas is that panel.
		/// </summary>
		public Canvas MainCanvas;

		public Canvas SecondaryCanvas;

		public Button OpenButton;

		public SwitchToObject SwitchTo;

		public Randomizer Randomize;

		public OnCanvasClosed OnClosed;

		public AvatarItemChangedValue OnItemChanged;

		/// <summary>
		/// Pool used by RandomizeVariation when canChooseAnything is false. Null falls back to the
		/// full range, and an empty array makes randomizing do nothing.
		/// </summary>
		public int[] RandomlySelectableVariations;

		/// <summary>
		/// Exclusive upper bound for variation indices. SetFeatureValue clamps into
		/// 0..NumVariations-1, ShowVariationPage builds this many thumbnails, and
		/// CreateFeatureDescriptors stores it as the feature's default.
		/// </summary>
		public int NumVariations;

		public AfterSetupBehaviour AfterSetup;

		/// <summary>
		/// The object initializers in CreateFeatureDescriptors run after this constructor, so a
		/// NumVariations given there replaces the VariantCount read here. When the customizer has
		/// no such feature, Feature stays null and NumVariations stays 0 unless an initializer sets
		/// it.
		/// </summary>
		public AvatarFeatureDescriptor(AvatarCustomizer avatarCustomizer, FeatureId featureId)
		{
			FeatureId = featureId;
			Prefix = featureId.ToString(string.Empty);
			if (avatarCustomizer.TryGetFeature(featureId, out Feature))
			{
				NumVariations = Feature.VariantCount;
			}
		}

		public void RefreshRandomlySelectables(StateGameAvatar state)
		{
			// Rebuilds the pool as every index from 0 to NumVariations-1; with NumVariations 4 it
			// becomes {0,1,2,3}, so restricted and unrestricted randomizing currently draw from
			// the same range.
			RandomlySelectableVariations = new int[NumVariations];
			for (int i = 0; i < NumVariations; i++)
			{
				RandomlySelectableVariations[i] = i;
			}
		}
	}

	/// <summary>
	/// One clickable thumbnail in the variation chooser. It clones a template canvas, keeps handles
	/// to its layered images (base, hover, selected, icon, lock) and switches their visibility from
	/// Over and Selected; its Button.Tag points back to the item.
	/// </summary>
	[ObfuscatorSkipType(Fields = true, Properties = true, Methods = true)]
	protected class AvatarItem
	{
		/// <summary>
		/// Relative stem for thumbnail paths; the ImagePath setter loads these paths under
		/// GUI_IMAGE_PATH with a ".png" suffix.
		/// </summary>
		public const string DEFAULT_IMAGE_PATH = "Avatar/";

		public const string GUI_IMAGE_PATH = "Gui/Textures/";

		public AvatarFeatureDescriptor AvatarFeatureDescriptor;

		public Button Button;

		public Canvas Canvas;

		public int Variation;

		private Image Image;

		private Image ImageIcon;

		private Image ImageLocked;

		private Image ImageOver;

		private Image ImageSelected;

		/// <summary>
		/// Grid cell inside the item's page, set by SetupBehavior and used by LayoutFinished to
		/// offset the canvas.
		/// </summary>
		private int mCol;

		protected string mImagePath;

		protected bool mOver;

		private bool mOwnsItem;

		private int mRow;

		protected bool mSelected;

		private StateGameAvatar mState;

		/// <summary>
		/// A new path reloads the icon texture from GUI_IMAGE_PATH + path + ".png" and reloads the
		/// fixed hover, selected and lock overlays; assigning the same path again loads nothing.
		/// For example "Avatar/" + prefix + "/3" loads "Gui/Textures/Avatar/" + prefix + "/3.png".
		/// </summary>
		public string ImagePath
		{
			get
			{
				return mImagePath;
			}
			set
			{
				if (mImagePath != value)
				{
					mImagePath = value;
					if (ImageIcon != null)
					{
						ImageIcon.SetImage(AssetBundleManager.LoadAsset(mState, GUI_IMAGE_PATH + mImagePath + ".png", true) as Texture2D);
					}
					if (ImageOver != null)
					{
						ImageOver.SetImage(AssetBundleManager.LoadAsset(mState, "Gui/Textures/Avatar/ButtonAvaCustOver.png", true) as Texture2D);
					}
					if (ImageSelected != null)
					{
						ImageSelected.SetImage(AssetBundleManager.LoadAsset(mState, "Gui/Textures/Avatar/ButtonAvaItemDown.png", true) as Texture2D);
					}
					if (ImageLocked != null)
					{
						ImageLocked.SetImage(AssetBundleManager.LoadAsset(mState, "Gui/Textures/Avatar/ArticleLock.png", true) as Texture2D);
					}
				}
			}
		}

		/// <summary>
		/// A change of hover reruns the Selected setter with the current selection, so the image
		/// layers are recomputed.
		/// </summary>
		public bool Over
		{
			get
			{
				return mOver;
			}
			set
			{
				if (mOver != value)
				{
					mOver = value;
					Selected = mSelected;
				}
			}
		}

		/// <summary>
		/// At most one of the three layers is shown. Selected wins over hover, and hover wins over
		/// the base image: an item that is hovered but not selected shows ImageOver and hides
		/// Image, while a selected item hides both of the others. When ImageSelected is missing, a
		/// selected item shows the base image unless it is hovered and an ImageOver exists.
		/// </summary>
		public bool Selected
		{
			get
			{
				return mSelected;
			}
			set
			{
				bool selectedShown = false;
				bool overShown = false;
				mSelected = value;
				if (ImageSelected != null)
				{
					ImageSelected.IsVisible = (selectedShown = mSelected);
				}
				if (ImageOver != null)
				{
					ImageOver.IsVisible = (overShown = !selectedShown && !mSelected && mOver);
				}
				if (Image != null)
				{
					Image.IsVisible = !overShown && !selectedShown && (!mSelected || !mOver || ImageOver == null);
				}
			}
		}

		public State State
		{
			get
			{
				return mState;
			}
		}

		/// <summary>
		/// A null template gives an item with no Canvas or Button, and SetupBehavior then returns
		/// without doing anything. The images and button are looked up by id in the clone, so each
		/// may be null if the template lacks it.
		/// </summary>
		public AvatarItem(StateGameAvatar state, Canvas canvasToClone)
		{
			AppGlobals.AssertWithMessage(state != null, "No state, no AvatarItem, sorry!");
			mState = state;
			if (!(canvasToClone != null))
			{
				return;
			}
			Canvas = canvasToClone.Clone(true) as Canvas;
			Image = Canvas.GetControlById<Image>("Image");
			ImageOver = Canvas.GetControlById<Image>("ImageOver");
			ImageSelected = Canvas.GetControlById<Image>("ImageSelected");
			ImageIcon = Canvas.GetControlById<Image>("ImageIcon");
			ImageLocked = Canvas.GetControlById<Image>("ImageLocked");
			Button = Canvas.GetControlById<Button>("Button");
			if (Button != null)
			{
				Button.Tag = this;
			}
		}

		/// <summary>
		/// Places the canvas in its page's grid. scale converts the template's design coordinates
		/// to screen units, and the item then moves by whole cell sizes. Example: Bounds.width 80
		/// with CanvasWidth 40 gives scale 2, so CanvasX 5 becomes 10, and column 2 adds another
		/// 160 to the parent's left edge.
		/// </summary>
		public void LayoutFinished()
		{
			float scale = Canvas.Bounds.width / Canvas.CanvasWidth.Value;
			Canvas.SetX(Canvas.CanvasX.Value * scale + Canvas.Parent.Bounds.xMin + Canvas.Bounds.width * mCol);
			Canvas.SetY(Canvas.CanvasY.Value * scale + Canvas.Parent.Bounds.yMin + Canvas.Bounds.height * mRow);
		}

		/// <summary>
		/// Marks the item as owned and hides its lock overlay to match.
		/// </summary>
		public void RefreshBoughtState()
		{
			mOwnsItem = true;
			if (ImageLocked != null)
			{
				ImageLocked.IsVisible = !mOwnsItem;
			}
		}

		/// <summary>
		/// col and row come from ShowVariationPage, and the canvas id combines prefix and variation
		/// so each thumbnail gets its own id. A descriptor's AfterSetup replaces UsualAfterSetup;
		/// flags and skin tones name their images differently. Selected is assigned after the image
		/// is set up, so the layer visibility matches the initial selection.
		/// </summary>
		public void SetupBehavior(AvatarFeatureDescriptor descriptor, int variation, int col, int row, bool selected)
		{
			if (!(Canvas != null))
			{
				return;
			}
			AppGlobals.AssertWithMessage(!(Canvas == null), "No Canvas, no AvatarItem, sorry!");
			Variation = variation;
			AvatarFeatureDescriptor = descriptor;
			mCol = col;
			mRow = row;
			Canvas.Id = "CanvasContent" + descriptor.Prefix + variation;
			if (descriptor.AfterSetup != null)
			{
				descriptor.AfterSetup(descriptor, this);
			}
			else
			{
				UsualAfterSetup(descriptor, this);
			}
			Selected = selected;
		}

		/// <summary>
		/// Default thumbnail naming is "Avatar/&lt;prefix&gt;/&lt;variation&gt;", followed by a
		/// refresh of the lock state.
		/// </summary>
		public static void UsualAfterSetup(AvatarFeatureDescriptor descriptor, AvatarItem item)
		{
			item.ImagePath = DEFAULT_IMAGE_PATH + descriptor.Prefix + "/" + item.Variation;
			item.RefreshBoughtState();
		}
	}

	/// <summary>
	/// Number of jersey variants; OnJerseyButtonPressed wraps back to 0 when it reaches this value.
	/// </summary>
	protected const int JerseyVariationCount = 6;

	/// <summary>
	/// Levels for RefreshCountdown. A change sets 1, which makes the appearance apply on the second
	/// CommitChanges call after it. A count of 0 applies on the next call.
	/// </summary>
	protected const int ChangedRefreshLevel = 1;

	protected const int ClearedRefreshLevel = 0;

	protected const int GenderFeatureSlot = 2;

	public Button ButtonBoots;

	public Button ButtonCancel;

	public Button ButtonDress;

	public Button ButtonDressColor1;

	public Button ButtonDressColor2;

	public Button ButtonFlag;

	public Button ButtonGloves;

	public Button ButtonGoggles;

	public Button ButtonHelmet;

	public Button ButtonOkay;

	public Button ButtonOneMinus;

	public Button ButtonOnePlus;

	public Button ButtonRandomize;

	public Button ButtonSkiSticksBindings;

	public Button ButtonSkinTone;

	public Button ButtonStartingNumber;

	public Button ButtonJersey;

	public Canvas CanvasDots;

	public Canvas CanvasDressColors;

	public Canvas CanvasGender;

	public Canvas CanvasMain;

	public Canvas CanvasMenuBar;

	public Canvas CanvasOneVariation;

	public Canvas CanvasOneVariationPage;

	public Canvas CanvasSpinner;

	public Canvas CanvasStartingNumber;

	public Canvas CanvasSwipeContent;

	public Canvas CanvasVariationChooser;

	public Canvas CanvasViewport;

	public Canvas CanvasWheel;

	public Canvas CanvasWheelActiveArea;

	public Image ImageBackground;

	public Image ImageColorPicker;

	public Image ImageColorWheel;

	public Image ImageDots;

	public Image ImageProgress;

	public Image ImageSpinner;

	public Label LabelStartingNumber;

	public Label LabelStartingNumberFrontPage;

	public RadioButton RadioButtonFemale;

	public RadioButton RadioButtonMale;

	public Slider SliderBrightness;

	public Slider SliderStartingNumber;

	public Text TextSpinnerProgress;

	protected Animation SkierAnimation;

	/// <summary>
	/// Countdown that CommitChanges consumes: 0 applies on the next call, positive values drop by
	/// one per call, and -1 means nothing is pending.
	/// </summary>
	protected int RefreshCountdown;

	/// <summary>
	/// Serialized appearance strings. SaveAppearance writes only when they differ, unless forced,
	/// and LoadFromProfile makes them equal so a fresh load is not written straight back.
	/// </summary>
	protected string LastSavedAppearance;

	protected AvatarCustomizer ModelCustomizer;

	protected Camera AvatarCamera;

	protected ColorWheel ColorWheel;

	protected int ItemsPerRow;

	protected string CurrentAppearance;

	/// <summary>
	/// Feature whose chooser is open, or null while the main menu shows. RefreshAfterLoad saves
	/// only when it is null, and RandomizeAll picks its mode from it.
	/// </summary>
	protected AvatarFeatureDescriptor ActiveFeature;

	protected DressCustomizer[] DressCustomizers;

	/// <summary>
	/// Which of the two dress colors the color wheel currently edits.
	/// </summary>
	protected FeatureId ActiveColorFeature;

	protected XmlGameEdition GameEdition;

	/// <summary>
	/// Filled by CreateFeatureDescriptors. Several methods index it directly by Dress, Jersey,
	/// StartingNumber, SkinTone or PlayerModel, so those keys must exist.
	/// </summary>
	protected Dictionary<FeatureId, AvatarFeatureDescriptor> FeatureDescriptors;

	/// <summary>
	/// Flag codes in the order of the edition's locations; a Flag variation is an index into this
	/// list.
	/// </summary>
	protected List<string> FlagNames;

	private Rect progressBounds;

	protected bool GhostHidden;

	protected int ItemsPerPage;

	private IEnumerator loadRoutine;

	/// <summary>
	/// Pending delayed apply of the starting number. It is stopped and nulled wherever the number
	/// is applied at once, so it cannot fire afterwards.
	/// </summary>
	private IEnumerator startingNumberRoutine;

	/// <summary>
	/// Set by RefreshLayout. UpdateOrdered then reattaches SelectItemAt as the swipe release
	/// handler, which ClearVariationItems detached.
	/// </summary>
	protected bool NeedsHitRefresh;

	/// <summary>
	/// Load-step counter read by Progress. OnLateEnable and OnExit reset it to -2, and NextStep
	/// advances it.
	/// </summary>
	protected int StepIndex;

	private bool mouseDown;

	/// <summary>
	/// Name of the last step passed to NextStep, so repeated calls with the same name, as in the
	/// wait loops, count only once.
	/// </summary>
	protected string PendingStep;

	private bool wasMouseDown;

	/// <summary>
	/// When set, the next CommitChanges reloads from the profile and reselects the chooser item
	/// instead of committing.
	/// </summary>
	private bool profileReloadPending;

	protected ProfileManager ProfileSource;

	protected GameObject OptionsRoot;

	/// <summary>
	/// Rows on the current chooser pages: 1 for dress, 2 for skin tone and 3 otherwise.
	/// ArrangeVariationPages shortens the pages when there are fewer than 3.
	/// </summary>
	protected int PageRows;

	/// <summary>
	/// Set as the last step of LoadSequence; RefreshAfterLoad and OnExit touch the skier and save
	/// only once it is true.
	/// </summary>
	protected bool IsLoaded;

	protected AvatarItem SelectedItem;

	/// <summary>
	/// Handshake flags between LoadSequence and PreserveSkierScene or SetupScene; they are read and
	/// written under syncLock.
	/// </summary>
	private bool skierCreated;

	private bool skierSceneLoaded;

	/// <summary>
	/// Clone of the scene's skier model shown in the preview; ModelCustomizer, SkierSetupRef and
	/// SkierAnimation are all found inside it.
	/// </summary>
	protected GameObject SkierClone;

	protected SkierSetup SkierSetupRef;

	private ImageRotator spinnerRotator;

	protected SwipeAnimator ScrollController;

	protected List<AvatarItem> AvatarItems = new List<AvatarItem>();

	/// <summary>
	/// Snapshot of CurrentConfig taken when a feature opens and in SetupFeatureDescriptors. The
	/// OnClosed handlers restore from it on cancel, and SetupDressColors reads the dress variation
	/// from it.
	/// </summary>
	protected AvatarAppearance SavedConfig = new AvatarAppearance();

	protected List<Canvas> PageCanvases = new List<Canvas>();

	/// <summary>
	/// The appearance being edited. Every SwitchTo writes here, and CommitChanges applies it to
	/// ModelCustomizer.
	/// </summary>
	protected AvatarAppearance CurrentConfig = new AvatarAppearance();

	/// <summary>
	/// Cameras and lights switched off by SetupScene, each list paired by index with a list of
	/// their earlier enabled states.
	/// </summary>
	protected List<Camera> DisabledCameras = new List<Camera>();

	protected List<bool> DisabledCameraStates = new List<bool>();

	protected List<Light> DisabledLights = new List<Light>();

	protected List<bool> DisabledLightStates = new List<bool>();

	/// <summary>
	/// Per-feature fallback values passed to LoadFeatures when reading preferences; filled by
	/// CreateFeatureDescriptors.
	/// </summary>
	protected AvatarAppearance DefaultConfig = new AvatarAppearance();

	protected System.Random RandomSource = new System.Random();

	/// <summary>
	/// Guards the step and handshake fields shared by LoadSequence, the scene initializer,
	/// OnLateEnable and OnExit.
	/// </summary>
	private object syncLock = new object();

	/// <summary>
	/// Old thumbnails are destroyed first, and the cancel snapshot is taken before BeforeOpened
	/// runs. BeforeOpened builds the new thumbnails, and only then are the main menu hidden and the
	/// chooser shown. The call does nothing while a modal state disables the screen.
	/// </summary>
	protected void OpenFeature(AvatarFeatureDescriptor descriptor)
	{
		if (!IsDisabledByModalState)
		{
			ClearVariationItems();
			SavedConfig.CopyFrom(CurrentConfig);
			ActiveFeature = descriptor;
			if (descriptor.SecondaryCanvas != null)
			{
				descriptor.SecondaryCanvas.IsVisible = true;
			}
			if (descriptor.BeforeOpened != null)
			{
				descriptor.BeforeOpened(descriptor);
			}
			CanvasMain.IsVisible = false;
			descriptor.MainCanvas.IsVisible = true;
			SetMenuVisible();
		}
	}

	/// <summary>
	/// Stores the flag index, then reads the clamped index back from CurrentConfig. That index is
	/// mapped to its flag code and the code to a location id, which is saved in avatar preferences.
	/// </summary>
	protected virtual void SetFlagVariation(AvatarFeatureDescriptor descriptor, object value)
	{
		SetFeatureValue(descriptor, value);
		int flagIndex = (int)CurrentConfig[FeatureId.Flag];
		AvatarPreferences.GetInstance().SetLocation(GetLocationId(FlagNames[flagIndex]));
	}

	/// <summary>
	/// Swaps the visible image on the starting-number canvas from "ImageJersey" + old index to the
	/// new one and stores the index on the feature. Missing images are skipped, and CurrentConfig
	/// is not written here.
	/// </summary>
	protected void SetJerseyNumber(AvatarFeatureDescriptor descriptor, object value)
	{
		Image oldJersey = CanvasStartingNumber.GetControlById<Image>("ImageJersey" + descriptor.Feature.VariantIndex);
		if (oldJersey != null)
		{
			oldJersey.IsVisible = false;
		}
		descriptor.Feature.VariantIndex = (int)value;
		Image newJersey = CanvasStartingNumber.GetControlById<Image>("ImageJersey" + descriptor.Feature.VariantIndex);
		if (newJersey != null)
		{
			newJersey.IsVisible = true;
		}
	}

	/// <summary>
	/// Returns early when the value is unchanged, so picking the same variation again schedules no
	/// commit. An int value is clamped into 0..NumVariations-1, so 12 with 8 variations becomes 7,
	/// and the model feature is marked dirty. RefreshCountdown is then set so CommitChanges applies
	/// the change.
	/// </summary>
	protected void SetFeatureValue(AvatarFeatureDescriptor descriptor, object value)
	{
		if ((int)CurrentConfig[descriptor.FeatureId] == (int)value)
		{
			return;
		}
		RefreshCountdown = ChangedRefreshLevel;
		if (value is int)
		{
			value = Mathf.Clamp((int)value, 0, descriptor.NumVariations - 1);
			if (descriptor.Feature != null)
			{
				descriptor.Feature.IsDirty = true;
			}
		}
		CurrentConfig[descriptor.FeatureId] = value;
	}

	/// <summary>
	/// While the chooser is open, variations 9 and 10 hide the dress-color panel and every other
	/// variation shows it. RefreshCountdown is reset to 0 after SetFeatureValue so the new dress
	/// applies on the next CommitChanges. The dress customizers receive the variation even when it
	/// did not change.
	/// </summary>
	protected void SetDressVariation(AvatarFeatureDescriptor descriptor, object value)
	{
		int variation = (int)value;
		if (CurrentConfig.Dress != variation)
		{
			if (descriptor.MainCanvas.IsVisible)
			{
				if (variation > 10 || variation <= 8)
				{
					descriptor.SecondaryCanvas.IsVisible = true;
				}
				else
				{
					descriptor.SecondaryCanvas.IsVisible = false;
				}
			}
			SetFeatureValue(descriptor, value);
			RefreshCountdown = 0;
		}
		if (DressCustomizers != null)
		{
			CurrentConfig.Dress = variation;
			foreach (DressCustomizer dressCustomizer in DressCustomizers)
			{
				dressCustomizer.ColorblendTexture = variation;
			}
		}
	}

	/// <summary>
	/// Builds one descriptor for each editable feature. Dress takes its count from the first dress
	/// customizer, so CreateSkierClone must have filled DressCustomizers first. The dress colors
	/// and PlayerModel have no open button and are reached through the Dress and SkinTone secondary
	/// canvases. Jersey has only SwitchTo, so it is never opened or randomized.
	/// </summary>
	protected virtual void CreateFeatureDescriptors(AvatarCustomizer avatarCustomizer)
	{
		FeatureDescriptors = new Dictionary<FeatureId, AvatarFeatureDescriptor>();
		FeatureDescriptors[FeatureId.Helmet] = new AvatarFeatureDescriptor(avatarCustomizer, FeatureId.Helmet)
		{
			OpenButton = ButtonHelmet,
			BeforeOpened = OpenDefaultVariations,
			MainCanvas = CanvasVariationChooser,
			SwitchTo = SetFeatureValue,
			Randomize = RandomizeVariation
		};
		FeatureDescriptors[FeatureId.Boots] = new AvatarFeatureDescriptor(avatarCustomizer, FeatureId.Boots)
		{
			OpenButton = ButtonBoots,
			BeforeOpened = OpenDefaultVariations,
			MainCanvas = CanvasVariationChooser,
			SwitchTo = SetFeatureValue,
			Randomize = RandomizeVariation
		};
		FeatureDescriptors[FeatureId.Gloves] = new AvatarFeatureDescriptor(avatarCustomizer, FeatureId.Gloves)
		{
			OpenButton = ButtonGloves,
			BeforeOpened = OpenDefaultVariations,
			MainCanvas = CanvasVariationChooser,
			SwitchTo = SetFeatureValue,
			Randomize = RandomizeVariation
		};
		FeatureDescriptors[FeatureId.SkiSticksBindings] = new AvatarFeatureDescriptor(avatarCustomizer, FeatureId.SkiSticksBindings)
		{
			OpenButton = ButtonSkiSticksBindings,
			BeforeOpened = OpenDefaultVariations,
			MainCanvas = CanvasVariationChooser,
			SwitchTo = SetFeatureValue,
			Randomize = RandomizeVariation
		};
		FeatureDescriptors[FeatureId.Goggles] = new AvatarFeatureDescriptor(avatarCustomizer, FeatureId.Goggles)
		{
			OpenButton = ButtonGoggles,
			BeforeOpened = OpenDefaultVariations,
			MainCanvas = CanvasVariationChooser,
			SwitchTo = SetFeatureValue,
			Randomize = RandomizeVariation
		};
		FeatureDescriptors[FeatureId.Dress] = new AvatarFeatureDescriptor(avatarCustomizer, FeatureId.Dress)
		{
			OpenButton = ButtonDress,
			BeforeOpened = SetupDressColors,
			MainCanvas = CanvasVariationChooser,
			SecondaryCanvas = CanvasDressColors,
			SwitchTo = SetDressVariation,
			Randomize = RandomizeVariation,
			NumVariations = DressCustomizers[0].ColorblendTextures.Count,
			OnClosed = RestoreDressColors
		};
		FeatureDescriptors[FeatureId.DressColor1] = new AvatarFeatureDescriptor(avatarCustomizer, FeatureId.DressColor1)
		{
			MainCanvas = CanvasDressColors,
			SwitchTo = ApplyDressColor,
			Randomize = RandomizeColor
		};
		FeatureDescriptors[FeatureId.DressColor2] = new AvatarFeatureDescriptor(avatarCustomizer, FeatureId.DressColor2)
		{
			MainCanvas = CanvasDressColors,
			SwitchTo = ApplyDressColor,
			Randomize = RandomizeColor
		};
		FeatureDescriptors[FeatureId.StartingNumber] = new AvatarFeatureDescriptor(avatarCustomizer, FeatureId.StartingNumber)
		{
			OpenButton = ButtonStartingNumber,
			BeforeOpened = SetupStartingNumberSlider,
			MainCanvas = CanvasStartingNumber,
			SwitchTo = SetStartingNumberSlider,
			Randomize = RandomizeStartingNumber,
			OnClosed = SetStartingNumberInstant,
			NumVariations = 100
		};
		AvatarFeatureDescriptor avatarFeatureDescriptor = new AvatarFeatureDescriptor(avatarCustomizer, FeatureId.SkinTone)
		{
			OpenButton = ButtonSkinTone,
			BeforeOpened = SetupGender,
			MainCanvas = CanvasVariationChooser,
			SecondaryCanvas = CanvasGender,
			SwitchTo = SetFeatureValue,
			Randomize = RandomizeVariation,
			OnClosed = RestoreGender,
			AfterSetup = SetSkinToneImage
		};
		// Skin-tone variants hold one image per tone for each of the two player models, so the
		// count is halved. With 10 feature variants there are 5 tones, and SetSkinToneImage maps
		// tone t and model m back to t*2+m.
		avatarFeatureDescriptor.NumVariations /= 2;
		FeatureDescriptors[FeatureId.SkinTone] = avatarFeatureDescriptor;
		FeatureDescriptors[FeatureId.PlayerModel] = new AvatarFeatureDescriptor(avatarCustomizer, FeatureId.PlayerModel)
		{
			MainCanvas = CanvasGender,
			SwitchTo = SetPlayerModel,
			Randomize = RandomizeVariation,
			NumVariations = 2
		};
		// Flag variation i is the edition's location i.
		FlagNames = new List<string>();
		foreach (XmlAppLocation location in State.FetchOrCreate<GameArgumentsBase>().Edition.Locations)
		{
			FlagNames.Add(location.Flag);
		}
		FeatureDescriptors[FeatureId.Flag] = new AvatarFeatureDescriptor(avatarCustomizer, FeatureId.Flag)
		{
			OpenButton = ButtonFlag,
			BeforeOpened = OpenDefaultVariations,
			MainCanvas = CanvasVariationChooser,
			SwitchTo = SetFlagVariation,
			Randomize = RandomizeVariation,
			NumVariations = FlagNames.Count,
			AfterSetup = SetFlagImage
		};
		FeatureDescriptors[FeatureId.Jersey] = new AvatarFeatureDescriptor(avatarCustomizer, FeatureId.Jersey)
		{
			SwitchTo = SetJerseyNumber,
			NumVariations = JerseyVariationCount
		};
		// The loop covers the ids from Dress up to, but not including, NumberOfFeatures. The default
		// stored for each id is its variation count, which is one past the last valid index; ids
		// that have no descriptor get 0.
		for (FeatureId featureId = FeatureId.Dress; featureId < FeatureId.NumberOfFeatures; featureId++)
		{
			// If assigning a default throws FormatException, that id keeps its earlier default and
			// the loop goes on.
			try
			{
				DefaultConfig[featureId] = (!FeatureDescriptors.ContainsKey(featureId)) ? 0 : FeatureDescriptors[featureId].NumVariations;
			}
			catch (FormatException)
			{
			}
		}
	}

	/// <summary>
	/// Runs after the skier clone exists. Items per row is the floor of chooser width over
	/// thumbnail width, so 500 / 120 gives 4. Each open button gets its descriptor as Tag and
	/// OnOpenButton as handler, and the descriptors' canvases start hidden. A feature whose open
	/// button is hidden loses its randomizer, together with the features on its secondary canvas,
	/// so RandomizeAll leaves them alone.
	/// </summary>
	private YieldInstruction SetupFeatureDescriptors()
	{
		SavedConfig.CopyFrom(CurrentConfig);
		ItemsPerRow = (int)Mathf.Floor(CanvasVariationChooser.Bounds.width / CanvasOneVariation.Bounds.width);
		ScrollController = new SwipeAnimator(CanvasVariationChooser, DragController.DragAxis.Horizontal, SwipeAnimator.Alignment.Middle);
		AvatarCustomizer avatarCustomizer = SkierClone.GetComponentInChildren<AvatarCustomizer>();
		avatarCustomizer.CollectSwitchers(avatarCustomizer.gameObject);
		CreateFeatureDescriptors(avatarCustomizer);
		foreach (KeyValuePair<FeatureId, AvatarFeatureDescriptor> item in FeatureDescriptors)
		{
			AvatarFeatureDescriptor descriptor = item.Value;
			if (descriptor.OpenButton != null)
			{
				descriptor.OpenButton.Tag = descriptor;
				descriptor.OpenButton.OnClick = OnOpenButton;
			}
			if (descriptor.MainCanvas != null)
			{
				descriptor.MainCanvas.IsVisible = false;
			}
			if (descriptor.SecondaryCanvas != null)
			{
				descriptor.SecondaryCanvas.IsVisible = false;
			}
			if (descriptor.Feature != null)
			{
				descriptor.RefreshRandomlySelectables(this);
			}
			if (descriptor.OpenButton != null && !descriptor.OpenButton.IsVisible)
			{
				descriptor.Randomize = null;
				foreach (KeyValuePair<FeatureId, AvatarFeatureDescriptor> other in FeatureDescriptors)
				{
					if (other.Value.MainCanvas == descriptor.SecondaryCanvas)
					{
						other.Value.Randomize = null;
					}
				}
			}
		}
		// Button images can be drawn now, because the buttons carry their descriptors in Tag.
		RefreshFeatureButtons();
		return NextStep("StepCreateAndSetupFeatureDescriptors");
	}

	/// <summary>
	/// Hue and saturation are uniform in [0,1). Brightness is spread over the customizer's
	/// brightness range, the same range PrepareControls gives the color wheel.
	/// </summary>
	protected void RandomizeColor(AvatarFeatureDescriptor descriptor, bool canChooseAnything)
	{
		float hue = (float)RandomSource.NextDouble();
		float saturation = (float)RandomSource.NextDouble();
		float brightness = Mathf.Lerp(AvatarCustomizer.BRIGHTNESS_MIN, AvatarCustomizer.BRIGHTNESS_MAX, (float)RandomSource.NextDouble());
		descriptor.SwitchTo(descriptor, new HsvColor(hue, saturation, brightness).ToColor());
	}

	/// <summary>
	/// With canChooseAnything, or without a pool, any index below NumVariations may come up;
	/// otherwise one pool entry is picked, and an empty pool changes nothing.
	/// </summary>
	protected void RandomizeVariation(AvatarFeatureDescriptor descriptor, bool canChooseAnything)
	{
		if (descriptor.SwitchTo != null)
		{
			if (canChooseAnything || descriptor.RandomlySelectableVariations == null)
			{
				descriptor.SwitchTo(descriptor, RandomSource.Next(descriptor.NumVariations));
			}
			else if (descriptor.RandomlySelectableVariations.Length > 0)
			{
				descriptor.SwitchTo(descriptor, descriptor.RandomlySelectableVariations[RandomSource.Next(descriptor.RandomlySelectableVariations.Length)]);
			}
		}
	}

	/// <summary>
	/// Flag thumbnails are named by flag code rather than index; variation 2 uses FlagNames[2].
	/// </summary>
	protected void SetFlagImage(AvatarFeatureDescriptor descriptor, AvatarItem item)
	{
		item.ImagePath = AvatarItem.DEFAULT_IMAGE_PATH + descriptor.Prefix + "/" + FlagNames[item.Variation];
	}

	/// <summary>
	/// Builds one row of dress thumbnails. The color panel follows the dress saved at open, using
	/// the same rule as SetDressVariation (hidden only for 9 and 10). DressColor1 becomes the
	/// wheel's target, and both current colors are pushed back to the customizers and swatches.
	/// </summary>
	protected void SetupDressColors(AvatarFeatureDescriptor descriptor)
	{
		int variation = (int)SavedConfig[descriptor.FeatureId];
		if (variation > 10 || variation <= 8)
		{
			descriptor.SecondaryCanvas.IsVisible = true;
		}
		else
		{
			descriptor.SecondaryCanvas.IsVisible = false;
		}
		ButtonDressColor1.OnClick = (ButtonDressColor2.OnClick = OnDressColorButton);
		ShowVariationPage(descriptor, 1);
		AppGlobals.AssertWithMessage(DressCustomizers != null && DressCustomizers.Length > 0, "No mCustomizerNodes[] for the skier!");
		ActiveColorFeature = FeatureId.DressColor1;
		descriptor = FeatureDescriptors[ActiveColorFeature];
		Color color = (Color)CurrentConfig[descriptor.FeatureId];
		ColorWheel.SetColor(color);
		ApplyDressColor(descriptor, color);
		descriptor = FeatureDescriptors[FeatureId.DressColor2];
		color = (Color)CurrentConfig[descriptor.FeatureId];
		ApplyDressColor(descriptor, color);
	}

	/// <summary>
	/// value must be a Color. Updates the config and the customizers, moves the wheel only when
	/// this color is the one being edited, and tints the swatch "Image" + prefix with the wheel's
	/// normalized form of the color.
	/// </summary>
	protected void ApplyDressColor(AvatarFeatureDescriptor descriptor, object value)
	{
		Color color = (Color)value;
		SetDressColor(descriptor.FeatureId, color);
		if (ActiveColorFeature == descriptor.FeatureId)
		{
			ColorWheel.SetColor(color);
		}
		Image colorImage = CanvasDressColors.GetControlById<Image>("Image" + descriptor.Prefix);
		colorImage.Color = ColorWheel.ToNormalizedColor(color);
	}

	/// <summary>
	/// OK keeps the edits. Cancel replays the saved dress variation and both saved colors through
	/// their SwitchTo delegates.
	/// </summary>
	protected void RestoreDressColors(AvatarFeatureDescriptor descriptor, bool cancel)
	{
		if (cancel)
		{
			descriptor.SwitchTo(descriptor, SavedConfig[descriptor.FeatureId]);
			descriptor = FeatureDescriptors[FeatureId.DressColor1];
			descriptor.SwitchTo(descriptor, (Color)SavedConfig[descriptor.FeatureId]);
			descriptor = FeatureDescriptors[FeatureId.DressColor2];
			descriptor.SwitchTo(descriptor, (Color)SavedConfig[descriptor.FeatureId]);
		}
	}

	/// <summary>
	/// Points the wheel at the color of the pressed button; any button other than ButtonDressColor1
	/// selects DressColor2.
	/// </summary>
	protected void OnDressColorPicked(Button button)
	{
		if (!IsDisabledByModalState)
		{
			ActiveColorFeature = ((button == ButtonDressColor1) ? FeatureId.DressColor1 : FeatureId.DressColor2);
			ColorWheel.SetColor((Color)CurrentConfig[ActiveColorFeature]);
			Image colorImage = CanvasDressColors.GetControlById<Image>("Image" + ActiveColorFeature);
			colorImage.Color = ColorWheel.GetDisplayColor();
		}
	}

	/// <summary>
	/// Skin tone opens with two rows of thumbnails. The radios follow CurrentConfig.PlayerModel: 0
	/// selects male and any other value female.
	/// </summary>
	protected void SetupGender(AvatarFeatureDescriptor descriptor)
	{
		RadioButtonFemale.OnClick = OnFemaleButton;
		RadioButtonMale.OnClick = OnMaleButton;
		ShowVariationPage(descriptor, 2);
		RadioButtonMale.Selected = CurrentConfig.PlayerModel == 0;
		RadioButtonFemale.Selected = !RadioButtonMale.Selected;
	}

	/// <summary>
	/// A model change marks both the model feature and the skin-tone feature dirty, because
	/// skin-tone images are chosen per model. If the skin-tone chooser is open, its thumbnails are
	/// rebuilt so SetSkinToneImage uses the new model. The visible model is switched even when the
	/// value is unchanged.
	/// </summary>
	protected void SetPlayerModel(AvatarFeatureDescriptor descriptor, object value)
	{
		int playerModel = (int)value;
		if (CurrentConfig.PlayerModel != playerModel)
		{
			RefreshCountdown = ChangedRefreshLevel;
			CurrentConfig.PlayerModel = playerModel;
			if (descriptor.Feature != null)
			{
				descriptor.Feature.VariantIndex = playerModel;
				descriptor.Feature.IsDirty = true;
			}
			descriptor = FeatureDescriptors[FeatureId.SkinTone];
			if (descriptor.Feature != null)
			{
				descriptor.Feature.IsDirty = true;
			}
			if (ActiveFeature == descriptor)
			{
				ClearVariationItems();
				descriptor.BeforeOpened(descriptor);
			}
		}
		ShowSkierModel(playerModel);
	}

	/// <summary>
	/// Male maps to model 0 and female to 1, routed through the PlayerModel descriptor.
	/// </summary>
	protected void OnGenderPicked(Button button)
	{
		if (!IsDisabledByModalState)
		{
			AvatarFeatureDescriptor avatarFeatureDescriptor = FeatureDescriptors[FeatureId.PlayerModel];
			avatarFeatureDescriptor.SwitchTo(avatarFeatureDescriptor, (button == RadioButtonMale) ? 0 : 1);
		}
	}

	/// <summary>
	/// On cancel the skin tone is restored first and then the player model.
	/// </summary>
	protected void RestoreGender(AvatarFeatureDescriptor descriptor, bool cancel)
	{
		if (cancel)
		{
			descriptor.SwitchTo(descriptor, SavedConfig[descriptor.FeatureId]);
			descriptor = FeatureDescriptors[FeatureId.PlayerModel];
			descriptor.SwitchTo(descriptor, SavedConfig[descriptor.FeatureId]);
		}
	}

	/// <summary>
	/// Example: tone 3 with PlayerModel 1 uses image 7.
	/// </summary>
	protected void SetSkinToneImage(AvatarFeatureDescriptor descriptor, AvatarItem item)
	{
		item.ImagePath = AvatarItem.DEFAULT_IMAGE_PATH + descriptor.Prefix + "/" + (item.Variation * 2 + CurrentConfig.PlayerModel);
	}

	/// <summary>
	/// Wires the minus, plus and jersey buttons and the slider, then syncs the slider and label to
	/// the current number.
	/// </summary>
	protected void SetupStartingNumberSlider(AvatarFeatureDescriptor descriptor)
	{
		ButtonOneMinus.OnClick = (ButtonOnePlus.OnClick = OnStepButton);
		ButtonJersey.OnClick = OnJerseyButton;
		SliderStartingNumber.ValueChanged = OnSliderChanged;
		SliderStartingNumber.Value = CurrentConfig.StartingNumber;
		UpdateStartingNumber(SliderStartingNumber);
	}

	/// <summary>
	/// SwitchTo for the starting number goes through the slider, so a loaded or randomized number
	/// is delayed like a drag unless the caller then applies it directly.
	/// </summary>
	protected void SetStartingNumberSlider(AvatarFeatureDescriptor descriptor, object value)
	{
		SliderStartingNumber.Value = (int)value;
		UpdateStartingNumber(SliderStartingNumber);
	}

	/// <summary>
	/// Random.Next excludes its upper bound, so this picks 1 to 98. The pending delayed apply is
	/// cancelled and the number is applied at once with force.
	/// </summary>
	protected void RandomizeStartingNumber(AvatarFeatureDescriptor descriptor, bool canChooseAnything)
	{
		descriptor.SwitchTo(descriptor, RandomSource.Next(1, 99));
		if (startingNumberRoutine != null)
		{
			StopCoroutine(startingNumberRoutine);
			startingNumberRoutine = null;
		}
		SetStartingNumberValue(CurrentConfig.StartingNumber, true);
	}

	/// <summary>
	/// ButtonOnePlus adds one and any other button subtracts one. The result is clamped to 1..99,
	/// so 99 plus one stays 99.
	/// </summary>
	protected void ChangeStartingNumber(Button button)
	{
		if (!IsDisabledByModalState)
		{
			SliderStartingNumber.Value = Mathf.Clamp((int)SliderStartingNumber.Value + ((button != ButtonOnePlus) ? (-1) : 1), 1, 99);
			UpdateStartingNumber(SliderStartingNumber);
		}
	}

	/// <summary>
	/// SetJerseyNumber updates the image and the feature; SetFeatureValue records the index in the
	/// config and schedules a commit.
	/// </summary>
	protected void OnJerseyButtonPressed(Button button)
	{
		if (!IsDisabledByModalState)
		{
			// The jersey cycles through 0..5 and wraps from 5 back to 0.
			int jersey = (int)CurrentConfig[FeatureId.Jersey] + 1;
			AvatarFeatureDescriptor descriptor = FeatureDescriptors[FeatureId.Jersey];
			if (jersey >= JerseyVariationCount)
			{
				jersey = 0;
			}
			SetJerseyNumber(descriptor, jersey);
			SetFeatureValue(descriptor, jersey);
		}
	}

	/// <summary>
	/// Applies the number with force half a second after the last slider change; each new change
	/// restarts this routine.
	/// </summary>
	protected IEnumerator StartingNumberDelay()
	{
		yield return new WaitForSeconds(0.5f);
		SetStartingNumberValue(CurrentConfig.StartingNumber, true);
		startingNumberRoutine = null;
	}

	/// <summary>
	/// Clamps to 1..99. When the number changed, it is stored and the delay restarts, so dragging
	/// 12 to 13 to 14 within half a second applies only 14. The label is updated on every call.
	/// </summary>
	protected void UpdateStartingNumber(Slider slider)
	{
		int number = Mathf.Clamp((int)slider.Value, 1, 99);
		if (number != CurrentConfig.StartingNumber)
		{
			if (startingNumberRoutine != null)
			{
				StopCoroutine(startingNumberRoutine);
				startingNumberRoutine = null;
			}
			CurrentConfig.StartingNumber = number;
			startingNumberRoutine = StartingNumberDelay();
			if (startingNumberRoutine != null)
			{
				StartCoroutine(startingNumberRoutine);
			}
		}
		LabelStartingNumber.Text = CurrentConfig.StartingNumber.ToString();
	}

	protected void SetStartingNumberInstant(AvatarFeatureDescriptor descriptor, bool cancel)
	{
		if (startingNumberRoutine != null)
		{
			StopCoroutine(startingNumberRoutine);
			startingNumberRoutine = null;
		}
		// On cancel the saved number is restored, and it is forced only if it differs from the
		// current one. On OK the current number is applied with force, since the pending delayed
		// routine that would have applied it is cancelled first so it cannot fire later.
		SetStartingNumberValue((!cancel) ? CurrentConfig.StartingNumber : SavedConfig.StartingNumber, !cancel || SavedConfig.StartingNumber != CurrentConfig.StartingNumber);
	}

	/// <summary>
	/// Hook for subclasses. It is called once the GUI, the scene load request and the controls are
	/// ready, before the wait for the skier scene.
	/// </summary>
	protected virtual void OnSetupComplete()
	{
	}

	/// <summary>
	/// StepIndex over 6, clamped to 0..1. StepIndex 3 gives 0.5, drawing the progress bar at half
	/// its width, and the negative start values give 0.
	/// </summary>
	private float Progress
	{
		get
		{
			return Mathf.Clamp01(StepIndex / 6f);
		}
	}

	/// <summary>
	/// The first call after loading moves the clone onto the scene root's layer, pins its first
	/// LOD, disables the ghost blender and turns off fading; GhostHidden limits this to once. Every
	/// later call steps CommitChanges and saves only while no chooser is open.
	/// </summary>
	public override void RefreshAfterLoad()
	{
		base.RefreshAfterLoad();
		if (IsLoaded && !GhostHidden)
		{
			SetLayerRecursive(SkierClone, OptionsRoot.layer);
			SetLodVisibility(SkierClone);
			GhostAlphaBlender ghostAlphaBlender = OptionsRoot.GetComponentInChildren<GhostAlphaBlender>();
			if (ghostAlphaBlender != null)
			{
				ghostAlphaBlender.enabled = false;
			}
			FeatureMapModulator[] modulators = SkierClone.GetComponentsInChildren<FeatureMapModulator>();
			if (modulators != null)
			{
				foreach (FeatureMapModulator featureMapModulator in modulators)
				{
					featureMapModulator.SetFadeFactor(false);
				}
			}
			GhostHidden = true;
		}
		if (IsLoaded)
		{
			CommitChanges(false);
			if (ActiveFeature == null)
			{
				SaveAppearance(false);
			}
		}
	}

	public override void OnExit()
	{
		// Once the preview has loaded, the appearance is saved with force on exit, whether or not it
		// changed; before, the current appearance is still the empty default.
		if (IsLoaded)
		{
			SaveAppearance(true);
		}
		if (loadRoutine != null)
		{
			StopCoroutine(loadRoutine);
			loadRoutine = null;
		}
		if (startingNumberRoutine != null)
		{
			StopCoroutine(startingNumberRoutine);
			startingNumberRoutine = null;
		}
		lock (syncLock)
		{
			PendingStep = null;
			StepIndex = -2;
			skierSceneLoaded = false;
			skierCreated = false;
		}
		if (AvatarCamera != null)
		{
			AvatarCamera.enabled = false;
		}
		for (int i = 0; i < DisabledCameras.Count; i++)
		{
			if (DisabledCameras[i] != null)
			{
				DisabledCameras[i].enabled = DisabledCameraStates[i];
			}
		}
		DisabledCameras.Clear();
		DisabledCameraStates.Clear();
		for (int j = 0; j < DisabledLights.Count; j++)
		{
			if (DisabledLights[j] != null)
			{
				DisabledLights[j].enabled = DisabledLightStates[j];
			}
		}
		DisabledLights.Clear();
		DisabledLightStates.Clear();
		// Looks the scene root up by name when SetupScene did not store it, so the root is still
		// destroyed.
		if (OptionsRoot == null)
		{
			OptionsRoot = GameObject.Find("OptionsAvatar");
		}
		if (OptionsRoot != null)
		{
			UnityEngine.Object.Destroy(OptionsRoot);
			OptionsRoot = null;
		}
		AvatarCamera = null;
		IsLoaded = false;
		GhostHidden = false;
		DestroyAll();
		// The shared menu bar is shown again before the base state exits.
		State.FetchOrCreate<MenuBarManager>().Show(this);
		base.OnExit();
	}

	public override void ResolveServices()
	{
		base.ResolveServices();
		ProfileSource = State.FetchOrCreate<ProfileManager>();
		GameEdition = (XmlGameEdition)State.FetchOrCreate<GameArgumentsBase>().Edition;
	}

	public override void HandleEvent(object eventData, ref bool handled)
	{
		base.HandleEvent(eventData, ref handled);
	}

	/// <summary>
	/// Resets step and handshake state under the lock before starting a fresh LoadSequence.
	/// </summary>
	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		lock (syncLock)
		{
			PendingStep = null;
			StepIndex = -2;
			skierSceneLoaded = false;
			skierCreated = false;
		}
		loadRoutine = LoadSequence();
		StartCoroutine(loadRoutine);
	}

	/// <summary>
	/// Advances the spinner and progress bar each frame. Once descriptors, swipe and color wheel
	/// exist, it tracks mouse-down edges to decide between brightness slider, wheel and swipe, and
	/// feeds wheel changes into the active dress color. It also updates swiping and the hover state
	/// of every thumbnail.
	/// </summary>
	public override void UpdateOrdered()
	{
		if (spinnerRotator != null && ImageSpinner != null && ImageSpinner.IsVisible)
		{
			spinnerRotator.Update();
			if (ImageProgress != null)
			{
				ImageProgress.SetWidth(progressBounds.width * Progress);
			}
		}
		// Before setup completes the mouse state is cleared, so the first frame afterwards sees no
		// stale press.
		if (FeatureDescriptors == null || ScrollController == null || ColorWheel == null)
		{
			wasMouseDown = false;
			mouseDown = false;
			return;
		}
		wasMouseDown = mouseDown;
		mouseDown = Input.GetMouseButton(0);
		AvatarFeatureDescriptor avatarFeatureDescriptor = FeatureDescriptors[FeatureId.Dress];
		// The wheel drives a color only while the dress chooser is open, and SwitchTo runs only
		// when the wheel's color differs from the stored one.
		if (avatarFeatureDescriptor == ActiveFeature && !IsDisabledByModalState)
		{
			ColorWheel.Update();
			avatarFeatureDescriptor = FeatureDescriptors[ActiveColorFeature];
			if ((Color)CurrentConfig[ActiveColorFeature] != ColorWheel.GetColor())
			{
				avatarFeatureDescriptor.SwitchTo(avatarFeatureDescriptor, ColorWheel.GetColor());
			}
		}
		// On press: dragging the brightness slider blocks both wheel and swipe, a wheel drag
		// blocks swiping, and otherwise a swipe phase of None, Began or Moved blocks the wheel. On
		// release both are enabled again.
		if (mouseDown && !wasMouseDown)
		{
			if (SliderBrightness != null && SliderBrightness.IsDragging)
			{
				ColorWheel.IsInputEnabled = false;
				ScrollController.canStartDrag = false;
			}
			else if (ColorWheel.IsDragging())
			{
				ScrollController.canStartDrag = false;
			}
			else if (ScrollController.CurrentPhase() == DragController.DragPhase.Moved || ScrollController.CurrentPhase() == DragController.DragPhase.Began || ScrollController.CurrentPhase() == DragController.DragPhase.None)
			{
				ColorWheel.IsInputEnabled = false;
			}
		}
		else if (!mouseDown && wasMouseDown)
		{
			ScrollController.canStartDrag = true;
			ColorWheel.IsInputEnabled = true;
		}
		if (!IsDisabledByModalState)
		{
			ScrollController.Update();
		}
		// Reattached after ScrollController.Update, in the frame following RefreshLayout.
		if (NeedsHitRefresh)
		{
			ScrollController.ContentReleased = SelectItemAt;
			NeedsHitRefresh = false;
		}
		Vector2 allScreenTouchPos = RootNode.MousePosition;
		foreach (AvatarItem item in AvatarItems)
		{
			item.Over = item.Button != null && item.Button.Bounds.Contains(allScreenTouchPos);
		}
	}

	/// <summary>
	/// Release handler that finds the thumbnail under the release point. A different thumbnail
	/// replaces the previous selection and passes its variation to the active feature's SwitchTo.
	/// Releasing on the item already selected only reasserts its selection.
	/// </summary>
	protected void SelectItemAt(Control control, Vector2 position)
	{
		if (IsDisabledByModalState)
		{
			return;
		}
		if (control != null)
		{
			AvatarItem avatarItem = AvatarItems.Find((AvatarItem candidate) => candidate.Button != null && candidate.Button.Bounds.Contains(position));
			if (avatarItem != null)
			{
				AvatarItem previousItem = SelectedItem;
				if (avatarItem != previousItem)
				{
					if (previousItem != null)
					{
						previousItem.Selected = false;
					}
					SelectedItem = avatarItem;
					SelectedItem.Selected = true;
					if (ActiveFeature.SwitchTo != null)
					{
						ActiveFeature.SwitchTo(ActiveFeature, SelectedItem.Variation);
					}
					else
					{
						AppGlobals.LogErrorCategory(LogCat.GUI, "mCurrentFeatureDescriptor.SwitchTo() not implemented/set: " + avatarItem.AvatarFeatureDescriptor.FeatureId, null);
					}
				}
				else
				{
					SelectedItem.Selected = true;
				}
				SetMenuVisible();
			}
		}
	}

	/// <summary>
	/// Builds a race key from the user config's game mode, track name and weather.
	/// </summary>
	protected RaceKey BuildRaceSetup()
	{
		XmlGameUserConfig config = (XmlGameUserConfig)State.FetchOrCreate<UserConfigManager>().Config;
		return new RaceKey(config.GameMode, config.TrackName, (Weather)config.Weather);
	}

	/// <summary>
	/// Uses the flag of the profile player's location when the edition has locations and the
	/// edition's own flag otherwise, with "INT" when the result is empty.
	/// </summary>
	protected string GetFlagCode()
	{
		string flag = string.Empty;
		XmlAppEdition edition = State.FetchOrCreate<GameArgumentsBase>().Edition;
		if (edition != null)
		{
			if (edition.Locations.Length > 0)
			{
				flag = edition.GetLocationFlag(State.FetchOrCreate<ProfileManager>().CurrentProfile.Player.Location);
			}
			else
			{
				flag = edition.Flag;
			}
		}
		return (flag.Length <= 0) ? "INT" : flag;
	}

	/// <summary>
	/// Lays out pages of ItemsPerRow * rows thumbnails. Item i goes to page i / ItemsPerPage,
	/// column i % ItemsPerRow and row (i / ItemsPerRow) % rows; with 4 per row and 3 rows, item 13
	/// lands on page 1, column 1, row 0. Items are added in variation order, so AvatarItems[i] has
	/// variation i.
	/// </summary>
	protected void ShowVariationPage(AvatarFeatureDescriptor avatarFeatureDescriptor, int rows)
	{
		ItemsPerPage = ItemsPerRow * rows;
		PageRows = rows;
		int selectedVariation = (int)CurrentConfig[avatarFeatureDescriptor.FeatureId];
		for (int i = 0; i < avatarFeatureDescriptor.NumVariations; i++)
		{
			AvatarItem avatarItem = new AvatarItem(this, CanvasOneVariation);
			Canvas page = GetOrCreateVariationPage(i / ItemsPerPage);
			avatarItem.SetupBehavior(avatarFeatureDescriptor, i, i % ItemsPerRow, i / ItemsPerRow % PageRows, selectedVariation == i);
			page.Add(avatarItem.Canvas);
			AvatarItems.Add(avatarItem);
		}
		RefreshLayout();
	}

	protected void OpenDefaultVariations(AvatarFeatureDescriptor descriptor)
	{
		ShowVariationPage(descriptor, 3);
	}

	/// <summary>
	/// Scene initializer that keeps the skier scene alive across scene loads and signals
	/// LoadSequence through skierSceneLoaded.
	/// </summary>
	protected bool PreserveSkierScene()
	{
		GameObject skierScene = GameObject.Find("SkierScene");
		UnityEngine.Object.DontDestroyOnLoad(skierScene);
		lock (syncLock)
		{
			skierSceneLoaded = true;
		}
		return true;
	}

	/// <summary>
	/// The dots image gets 0.1 units of width per page, so 4 pages give 0.4. The templates are
	/// hidden, the selected item is looked up and the swipe moves to that item's page.
	/// </summary>
	protected void RefreshLayout()
	{
		NeedsHitRefresh = true;
		Rect rect = ImageDots.UnscaledBounds;
		rect.width = PageCanvases.Count * 0.1f;
		ImageDots.UnscaledBounds = rect;
		ScrollController.Refresh();
		CanvasOneVariation.IsVisible = false;
		CanvasOneVariationPage.IsVisible = false;
		CanvasSwipeContent.IsVisible = true;
		CanvasDots.AlignToParent();
		ArrangeVariationPages();
		SelectedItem = AvatarItems.Find((AvatarItem item) => item.Selected);
		if (SelectedItem != null)
		{
			ScrollController.MoveTo(SelectedItem.Canvas.Parent);
			SetMenuVisible();
		}
	}

	/// <summary>
	/// With force or a count of 0, the config is applied to the model and serialized and the count
	/// becomes -1; any non-negative count then drops by one. A change that sets 1 therefore applies
	/// on the second call. Applying also cancels the pending starting-number delay.
	/// </summary>
	protected void CommitChanges(bool force = false)
	{
		if (profileReloadPending)
		{
			profileReloadPending = false;
			LoadFromProfile();
			SelectFeatureItem();
			return;
		}
		if (force || RefreshCountdown == 0)
		{
			if (startingNumberRoutine != null)
			{
				StopCoroutine(startingNumberRoutine);
				startingNumberRoutine = null;
			}
			ModelCustomizer.ApplyAppearance(CurrentConfig);
			RefreshCountdown = -1;
			CurrentAppearance = CurrentConfig.ToString();
		}
		if (RefreshCountdown >= 0)
		{
			RefreshCountdown--;
		}
	}

	/// <summary>
	/// Also runs as the layout-change handler set in LoadGui. Pages sit side by side from the
	/// template's left edge, so with page width 600 page 2 starts at xMin + 1200. The dots move
	/// right by width * (1 - unscaled width) / 2, and with fewer than three rows dots, viewport and
	/// pages move up or shrink by (3 - PageRows) item heights, such as 100 for two rows of 100-high
	/// items.
	/// </summary>
	protected void ArrangeVariationPages()
	{
		float pageX = CanvasOneVariationPage.Bounds.xMin;
		foreach (Canvas page in PageCanvases)
		{
			page.SetX(pageX);
			pageX += CanvasOneVariationPage.Bounds.width;
		}
		foreach (AvatarItem item in AvatarItems)
		{
			item.LayoutFinished();
		}
		if (PageCanvases.Count > 0)
		{
			float shift = ImageDots.Bounds.width * (1f - ImageDots.UnscaledBounds.width) * 0.5f;
			CanvasDots.SetX(CanvasDots.Bounds.xMin + shift);
			shift = (3 - PageRows) * CanvasOneVariation.Bounds.height;
			CanvasDots.SetY(CanvasDots.Bounds.yMin - shift);
			CanvasViewport.SetHeight(CanvasVariationChooser.Bounds.height - shift, false);
			foreach (Canvas page in PageCanvases)
			{
				page.SetHeight(page.Bounds.height - shift, false);
			}
			Image bevel = CanvasDots.GetControlById<Image>("ImageBevel");
			if (bevel != null)
			{
				bevel.SetWidth(bevel.Bounds.width * ImageDots.UnscaledBounds.width);
			}
		}
		if (ScrollController != null)
		{
			ScrollController.Activate();
		}
		if (ImageProgress != null)
		{
			progressBounds = ImageProgress.Bounds;
		}
	}

	/// <summary>
	/// Turns off LOD switching and enables only the renderers under the first LOD root of each LOD
	/// component; renderers under its other roots are disabled.
	/// </summary>
	protected void SetLodVisibility(GameObject target)
	{
		LevelOfDetail[] lods = target.GetComponentsInChildren<LevelOfDetail>(true);
		for (int i = 0; i < lods.Length; i++)
		{
			lods[i].enabled = false;
			if (lods[i].LodRoot.Count < 1)
			{
				continue;
			}
			for (int j = 0; j < lods[i].LodRoot.Count; j++)
			{
				Renderer[] renderers = lods[i].LodRoot[j].GetComponentsInChildren<Renderer>(true);
				foreach (Renderer renderer in renderers)
				{
					renderer.enabled = j == 0;
				}
			}
		}
	}

	/// <summary>
	/// With no chooser open, every feature with a randomizer is randomized within its selectable
	/// pool. With a chooser open, the active feature draws from its full range, its matching
	/// thumbnail is reselected, and the features on its secondary canvas are randomized too. A
	/// positive countdown drops to 0 so the next CommitChanges applies the result.
	/// </summary>
	protected void RandomizeAll()
	{
		if (IsDisabledByModalState)
		{
			return;
		}
		if (ActiveFeature == null)
		{
			foreach (KeyValuePair<FeatureId, AvatarFeatureDescriptor> item in FeatureDescriptors)
			{
				if (item.Value.Randomize != null)
				{
					item.Value.Randomize(item.Value, false);
				}
			}
		}
		else
		{
			if (ActiveFeature.Randomize != null)
			{
				if (SelectedItem != null)
				{
					SelectedItem.Selected = false;
				}
				ActiveFeature.Randomize(ActiveFeature, true);
				int targetVariation = ((AvatarItems.Count <= 0) ? (-1) : ((int)CurrentConfig[ActiveFeature.FeatureId]));
				SelectedItem = AvatarItems.Find((AvatarItem candidate) => candidate.Variation == targetVariation);
			}
			foreach (KeyValuePair<FeatureId, AvatarFeatureDescriptor> item in FeatureDescriptors)
			{
				if (item.Value.Randomize != null && item.Value.MainCanvas == ActiveFeature.SecondaryCanvas)
				{
					item.Value.Randomize(item.Value, true);
				}
			}
			if (SelectedItem != null)
			{
				SelectedItem.Selected = true;
				ScrollController.MoveTo(SelectedItem.Canvas.Parent);
				SetMenuVisible();
			}
		}
		if (RefreshCountdown > 0)
		{
			RefreshCountdown = 0;
		}
	}

	/// <summary>
	/// The release handler is detached first, so the swipe cannot select destroyed items.
	/// Thumbnails and pages are then destroyed, and the templates are made visible again for the
	/// next ShowVariationPage to clone.
	/// </summary>
	protected void ClearVariationItems()
	{
		ScrollController.ContentReleased = null;
		foreach (AvatarItem item in AvatarItems)
		{
			item.Canvas.Destroy();
		}
		AvatarItems.Clear();
		foreach (Canvas page in PageCanvases)
		{
			page.Destroy();
		}
		PageCanvases.Clear();
		SelectedItem = null;
		CanvasOneVariation.IsVisible = true;
		CanvasOneVariationPage.IsVisible = true;
	}

	/// <summary>
	/// Writes the config to avatar preferences and saves the profile only when the serialized
	/// appearance changed since the last save, or when forced, then redraws the menu button images.
	/// </summary>
	public virtual void SaveAppearance(bool force = false)
	{
		if (force || LastSavedAppearance != CurrentAppearance)
		{
			AvatarPreferences.GetInstance().SaveFeatures(CurrentConfig);
			ProfileSource.save();
			LastSavedAppearance = CurrentAppearance;
			RefreshFeatureButtons();
		}
	}

	/// <summary>
	/// hideOkay matters only when showing. The screen's own menu bar and the shared MenuBarManager
	/// are kept opposite, and nothing more happens when the bar is already in the requested state.
	/// </summary>
	protected void SetMenuVisible(bool visible = true, bool hideOkay = false)
	{
		if (visible)
		{
			ButtonOkay.IsVisible = !hideOkay;
		}
		if (CanvasMenuBar.IsVisible == visible)
		{
			return;
		}
		CanvasMenuBar.IsVisible = visible;
		if (visible)
		{
			State.FetchOrCreate<MenuBarManager>().Hide(this);
		}
		else
		{
			State.FetchOrCreate<MenuBarManager>().Show(this);
		}
	}

	/// <summary>
	/// Activates only the model at modelIndex, pinning its LOD first; an index out of range
	/// deactivates every model. Does nothing before CreateSkierClone has found SkierSetup.
	/// </summary>
	protected void ShowSkierModel(int modelIndex)
	{
		if (SkierSetupRef == null)
		{
			return;
		}
		for (int i = 0; i < SkierSetupRef.Models.Length; i++)
		{
			GameObject model = SkierSetupRef.Models[i].gameObject;
			if (i == modelIndex)
			{
				SetLodVisibility(model);
			}
			model.SetActive(i == modelIndex);
		}
	}

	/// <summary>
	/// Clamps into 1..99, so 0 becomes 1. When the number changed or force is set, it schedules a
	/// commit and sets the feature's dirty flag to force. It also shows the number patch for the
	/// feature's current variant index and updates the front-page label.
	/// </summary>
	protected void SetStartingNumberValue(int number, bool force)
	{
		number = Mathf.Clamp(number, 1, 99);
		if (CurrentConfig.StartingNumber != number || force)
		{
			RefreshCountdown = ChangedRefreshLevel;
			CurrentConfig.StartingNumber = number;
			AvatarFeature avatarFeature = FeatureDescriptors[FeatureId.StartingNumber].Feature;
			if (avatarFeature != null)
			{
				avatarFeature.IsDirty = force;
				Image numberImage = CanvasStartingNumber.GetControlById<Image>("ImageStartingNumber");
				if (numberImage != null && avatarFeature.Patches.Count > 0)
				{
					numberImage.SetImage(avatarFeature.Patches[0].Variations[avatarFeature.VariantIndex]);
				}
			}
			if (LabelStartingNumberFrontPage != null)
			{
				LabelStartingNumberFrontPage.Text = CurrentConfig.StartingNumber.ToString();
			}
		}
	}

	/// <summary>
	/// Refreshes the lock state of every thumbnail and rebuilds each feature's random pool.
	/// </summary>
	public void RefreshAllItems()
	{
		foreach (AvatarItem item in AvatarItems)
		{
			item.RefreshBoughtState();
		}
		foreach (AvatarFeatureDescriptor descriptor in FeatureDescriptors.Values)
		{
			if (descriptor.Feature != null)
			{
				descriptor.RefreshRandomlySelectables(this);
			}
		}
	}

	/// <summary>
	/// DressColor1 drives Color0 and any other id drives Color1 on each customizer. The config is
	/// updated, and a commit scheduled, only on an actual change.
	/// </summary>
	protected virtual void SetDressColor(FeatureId featureId, Color color)
	{
		if ((Color)CurrentConfig[featureId] != color)
		{
			CurrentConfig[featureId] = color;
			RefreshCountdown = ChangedRefreshLevel;
		}
		if (DressCustomizers != null)
		{
			foreach (DressCustomizer dressCustomizer in DressCustomizers)
			{
				if (featureId == FeatureId.DressColor1)
				{
					dressCustomizer.Color0 = color;
				}
				else
				{
					dressCustomizer.Color1 = color;
				}
			}
		}
	}

	/// <summary>
	/// Reads saved preferences over a copy of the current config, with DefaultConfig as fallback,
	/// and turns the saved location into a flag index. Every value is replayed through its SwitchTo
	/// so images and customizers update. Jersey and the dress customizers are then set directly,
	/// the starting number is forced, and the result is marked as saved. CommitChanges(true)
	/// applies everything at once and cancels the slider delay started by the starting-number
	/// SwitchTo.
	/// </summary>
	protected virtual void LoadFromProfile()
	{
		AvatarPreferences.GetInstance().InitializeColors();
		AvatarAppearance appearance = new AvatarAppearance(CurrentConfig);
		AvatarPreferences.GetInstance().LoadFeatures(ref appearance, DefaultConfig);
		appearance.Flag = GetFlagIndexById(AvatarPreferences.GetInstance().GetLocation());
		IEnumerable<AvatarFeatureDescriptor> descriptors = FeatureDescriptors.Select((KeyValuePair<FeatureId, AvatarFeatureDescriptor> pair) => pair.Value);
		foreach (AvatarFeatureDescriptor item in descriptors.Where((AvatarFeatureDescriptor descriptor) => descriptor.SwitchTo != null))
		{
			item.SwitchTo(item, appearance[item.FeatureId]);
		}
		CurrentConfig.Jersey = AvatarPreferences.GetInstance().GetFeatureIndex(FeatureId.Jersey);
		SetJerseyNumber(FeatureDescriptors[FeatureId.Jersey], CurrentConfig.Jersey);
		if (DressCustomizers != null)
		{
			foreach (DressCustomizer dressCustomizer in DressCustomizers)
			{
				dressCustomizer.Color0 = CurrentConfig.DressColor1;
				dressCustomizer.Color1 = CurrentConfig.DressColor2;
				dressCustomizer.ColorblendTexture = CurrentConfig.Dress;
			}
		}
		SetStartingNumberValue(CurrentConfig.StartingNumber, true);
		LastSavedAppearance = (CurrentAppearance = CurrentConfig.ToString());
		CommitChanges(true);
	}

	protected void SelectFeatureItem()
	{
		if (ActiveFeature == null)
		{
			return;
		}
		// AvatarItems[i] holds variation i because ShowVariationPage adds items in order.
		int variation = (int)CurrentConfig[ActiveFeature.FeatureId];
		AvatarItem avatarItem = AvatarItems[variation];
		if (avatarItem == null)
		{
			return;
		}
		AvatarItem previousItem = SelectedItem;
		if (avatarItem != previousItem)
		{
			if (previousItem != null)
			{
				previousItem.Selected = false;
			}
			SelectedItem = avatarItem;
			SelectedItem.Selected = true;
			SelectedItem.RefreshBoughtState();
			if (ActiveFeature.SwitchTo != null)
			{
				ActiveFeature.SwitchTo(ActiveFeature, SelectedItem.Variation);
			}
			else
			{
				AppGlobals.LogErrorCategory(LogCat.GUI, "mCurrentFeatureDescriptor.SwitchTo() not implemented/set: " + avatarItem.AvatarFeatureDescriptor.FeatureId, null);
			}
		}
		SetMenuVisible(true, false);
	}

	/// <summary>
	/// Clones the template page until the index exists; each clone is numbered by its position and
	/// added to the swipe content. Asking for page 2 when none exist creates pages 0, 1 and 2.
	/// </summary>
	protected Canvas GetOrCreateVariationPage(int index)
	{
		while (PageCanvases.Count <= index)
		{
			Canvas canvas = CanvasOneVariationPage.Clone(true) as Canvas;
			canvas.Id = "CanvasContentPage" + PageCanvases.Count;
			PageCanvases.Add(canvas);
			CanvasSwipeContent.Add(canvas);
		}
		return PageCanvases[index];
	}

	/// <summary>
	/// The order matters: descriptors need the clone and DressCustomizers created by SetupScene,
	/// and SetupScene needs the skier scene that LoadSkierScene requested.
	/// </summary>
	private IEnumerator LoadSequence()
	{
		yield return NextStep("first dummy");
		yield return LoadGui();
		yield return LoadSkierScene();
		yield return PrepareControls();
		OnSetupComplete();
		yield return NextStep("CollectEconomyItemsForLaterUse");
		bool ready;
		// These loops wait frame by frame for flags set from PreserveSkierScene and SetupScene.
		// The flags are read under syncLock, the same lock OnExit and OnLateEnable use to reset
		// them.
		do
		{
			lock (syncLock)
			{
				ready = skierSceneLoaded;
			}
			if (!ready)
			{
				yield return NextStep("mSemaphoreSkierSceneLoaded");
			}
		}
		while (!ready);
		yield return SetupScene();
		do
		{
			lock (syncLock)
			{
				ready = skierCreated;
			}
			if (!ready)
			{
				yield return NextStep("mSemaphoreSkierCreated");
			}
		}
		while (!ready);
		yield return SetupFeatureDescriptors();
		yield return NextStep("UpdateModelFromProfile");
		LoadFromProfile();
		yield return NextStep("UpdateModelFromProfile");
		SetMenuVisible(false, false);
		CanvasSpinner.IsVisible = false;
		ImageBackground.IsVisible = true;
		CanvasMain.IsVisible = true;
		ButtonRandomize.IsVisible = true;
		spinnerRotator.Stop();
		loadRoutine = null;
		// CreateSkierClone placed the clone 100 units above its anchor; it is moved onto the
		// anchor only once setup is done.
		SkierClone.transform.localPosition = Vector3.zero;
		SkierAnimation.GetComponent<Animation>()["finish_win"].weight = 1f;
		SkierAnimation.GetComponent<Animation>()["finish_win"].enabled = true;
		SkierAnimation.Play("finish_win");
		Transform skierPlane = OptionsRoot.transform.FindChild("SkierPlane");
		if (skierPlane != null)
		{
			skierPlane.gameObject.SetActive(true);
		}
		// Set last, so RefreshAfterLoad and OnExit act on a fully set-up screen.
		IsLoaded = true;
	}

	/// <summary>
	/// The nine main-menu feature buttons; unassigned ones are skipped.
	/// </summary>
	private void RefreshFeatureButtons()
	{
		Button[] buttons = new Button[] { ButtonHelmet, ButtonBoots, ButtonGloves, ButtonSkiSticksBindings, ButtonGoggles, ButtonDress, ButtonStartingNumber, ButtonSkinTone, ButtonFlag };
		foreach (Button button in buttons)
		{
			if (button != null)
			{
				RefreshButtonImage(button);
			}
		}
	}

	/// <summary>
	/// Each failed lookup logs and returns, leaving the later fields unset. The clone is parented
	/// under the scene root's SkierPosition, so searching the root for DressCustomizers includes
	/// the clone. Switchers move to the customizer material only when the edition enables dress
	/// customization and material slot 3 is filled.
	/// </summary>
	private void CreateSkierClone()
	{
		string modelName = "SkierModel";
		string clonePrefix = "OptionsAvatarSkier";
		GameObject model = GameObject.Find(modelName);
		if (model == null)
		{
			AppGlobals.LogError("Could not find skier model", null);
			return;
		}
		SkierClone = UnityEngine.Object.Instantiate(model) as GameObject;
		if (SkierClone == null)
		{
			AppGlobals.LogError("Could not instantiate skier '" + modelName + "'", null);
			return;
		}
		Transform skierPosition = OptionsRoot.transform.Find("SkierPosition");
		if (skierPosition == null)
		{
			AppGlobals.LogError("SkierPositions not found", null);
			return;
		}
		GameObject positionObject = skierPosition.gameObject;
		SkierClone.name = clonePrefix + "Model";
		SkierClone.transform.parent = positionObject.transform;
		SkierClone.transform.localPosition = Vector3.up * 100f;
		SkierClone.transform.localRotation = Quaternion.identity;
		SkierSetupRef = SkierClone.GetComponent<SkierSetup>();
		if (SkierSetupRef == null)
		{
			AppGlobals.LogError("Could not find SkierSetupScript", null);
			return;
		}
		ModelCustomizer = SkierClone.GetComponentInChildren<AvatarCustomizer>();
		if (ModelCustomizer == null)
		{
			AppGlobals.LogError("Could not find AvatarCustomizerScript", null);
			return;
		}
		MaterialSwitcher[] switchers = SkierClone.GetComponentsInChildren<MaterialSwitcher>();
		if (switchers != null)
		{
			foreach (MaterialSwitcher switcher in switchers)
			{
				if (GameEdition.DressCustomization && switcher.Materials.Length > 3 && switcher.Materials[3] != null)
				{
					switcher.SetMaterial(MaterialSwitcher.EMaterial.CUSTOMIZER, true);
				}
			}
		}
		SkierAnimation = SkierClone.GetComponentsInChildren<Animation>().Where((Animation animation) => animation.gameObject.name == "Skier").FirstOrDefault();
		FeatureMapModulator[] modulators = SkierClone.GetComponentsInChildren<FeatureMapModulator>();
		if (modulators != null)
		{
			foreach (FeatureMapModulator modulator in modulators)
			{
				modulator.SetFadeFactor(false);
			}
		}
		DressCustomizers = OptionsRoot.GetComponentsInChildren<DressCustomizer>();
	}

	/// <summary>
	/// Takes the first location whose flag equals flagName and asserts that one exists.
	/// </summary>
	private int GetLocationId(string flagName)
	{
		XmlAppLocation location = State.FetchOrCreate<GameArgumentsBase>().Edition.Locations.FirstOrDefault((XmlAppLocation candidate) => candidate.Flag == flagName);
		AppGlobals.AssertWithMessage(!(location == null), "Such a flag name was found in the appearance that this edition does not contain: " + flagName);
		return location.Id;
	}

	/// <summary>
	/// Returns the index in FlagNames of the flag of the location with this id; when several
	/// locations share a flag code, the first index is returned.
	/// </summary>
	private int GetFlagIndexById(int flagId)
	{
		XmlAppLocation location = State.FetchOrCreate<GameArgumentsBase>().Edition.Locations.FirstOrDefault((XmlAppLocation candidate) => candidate.Id == flagId);
		AppGlobals.AssertWithMessage(!(location == null), "Such a flag id was found in the profile that this edition does not contain: " + flagId);
		return FlagNames.IndexOf(location.Flag);
	}

	/// <summary>
	/// Depth-first, covering the target and all descendants.
	/// </summary>
	private void SetLayerRecursive(GameObject target, int layer)
	{
		target.layer = layer;
		for (int i = 0; i < target.transform.childCount; i++)
		{
			SetLayerRecursive(target.transform.GetChild(i).gameObject, layer);
		}
	}

	/// <summary>
	/// Needs OptionsRoot and its camera; if either is missing it logs and returns null before
	/// creating the skier or setting skierCreated.
	/// </summary>
	private YieldInstruction SetupScene()
	{
		OptionsRoot = GameObject.Find("OptionsAvatar");
		if (OptionsRoot == null)
		{
			AppGlobals.LogError("Root Scene Node not found.", null);
			return null;
		}
		OptionsRoot.SetActive(true);
		Transform cameraTransform = OptionsRoot.transform.Find("OptionsAvatarCamera");
		AvatarCamera = cameraTransform.gameObject.GetComponent<Camera>();
		if (AvatarCamera == null)
		{
			AppGlobals.LogError("OptionsAvatarCamera not found.", null);
			return null;
		}
		UnityEngine.Object[] cameras = UnityEngine.Object.FindObjectsOfType(typeof(Camera));
		foreach (UnityEngine.Object candidate in cameras)
		{
			Camera camera = candidate as Camera;
			// Every camera and light not on the avatar camera's layer is switched off, and its
			// earlier state is recorded. OnExit restores them by index, so the two lists of
			// each pair must stay the same length.
			if (camera != null && camera.gameObject.layer != AvatarCamera.gameObject.layer)
			{
				DisabledCameras.Add(camera);
				DisabledCameraStates.Add(camera.enabled);
				camera.enabled = false;
			}
		}
		AvatarCamera.enabled = true;
		UnityEngine.Object[] lights = UnityEngine.Object.FindObjectsOfType(typeof(Light));
		foreach (UnityEngine.Object candidate in lights)
		{
			Light light = candidate as Light;
			if (light != null && light.gameObject.layer != AvatarCamera.gameObject.layer)
			{
				DisabledLights.Add(light);
				DisabledLightStates.Add(light.enabled);
				light.enabled = false;
			}
		}
		CreateSkierClone();
		lock (syncLock)
		{
			skierCreated = true;
		}
		return NextStep("StepCreateSkierClone");
	}

	private YieldInstruction LoadGui()
	{
		// After the layout is set, ArrangeVariationPages is registered to run on layout changes
		// and the loading spinner starts turning.
		base.SetGuiLayout(GuiReader.ReadRoot(this, "StateGameAvatar"));
		RootControl.LayoutChanged = ArrangeVariationPages;
		RootControl.Initialize();
		spinnerRotator = new ImageRotator(ImageSpinner);
		spinnerRotator.Start();
		return NextStep("StepLoadGui");
	}

	/// <summary>
	/// Loads the "Skier" scene only when no "SkierScene" object exists yet, such as one kept alive
	/// by PreserveSkierScene.
	/// </summary>
	private YieldInstruction LoadSkierScene()
	{
		LoadScene("OptionsAvatar", true);
		GameObject skierScene = GameObject.Find("SkierScene");
		if (!skierScene)
		{
			LoadScene("Skier", true);
		}
		LoadAssetScene("InitScene", new SceneInitializer(PreserveSkierScene));
		return NextStep("StepLoadSkierScene");
	}

	/// <summary>
	/// The wheel's value range matches the brightness range used by RandomizeColor. OK and Cancel
	/// share OnCloseButton, which tells them apart by button identity.
	/// </summary>
	private YieldInstruction PrepareControls()
	{
		ColorWheel = new ColorWheel(ImageColorWheel, ImageColorPicker, SliderBrightness, CanvasWheelActiveArea, null);
		ColorWheel.ValueRange.Set(AvatarCustomizer.BRIGHTNESS_MIN, AvatarCustomizer.BRIGHTNESS_MAX);
		ActiveFeature = null;
		CanvasVariationChooser.IsVisible = false;
		CanvasSwipeContent.IsVisible = false;
		CanvasOneVariation.IsVisible = false;
		ButtonCancel.OnClick = (ButtonOkay.OnClick = OnCloseButton);
		ButtonRandomize.OnClick = OnRandomizeButton;
		return NextStep("StepPrepareTheControls");
	}

	/// <summary>
	/// The descriptor comes from Tag, set in SetupFeatureDescriptors; without it nothing happens. A
	/// negative saved index becomes 0. The image name is the flag code for the flag, tone * 2 +
	/// model for skin tone, and the index otherwise; the starting-number button keeps its image.
	/// The texture is "Textures/Avatar/&lt;feature&gt;/&lt;name&gt;.png".
	/// </summary>
	private void RefreshButtonImage(Button button)
	{
		AvatarFeatureDescriptor avatarFeatureDescriptor = (AvatarFeatureDescriptor)button.Tag;
		if (avatarFeatureDescriptor == null)
		{
			return;
		}
		int variation = AvatarPreferences.GetInstance().GetFeatureIndex(avatarFeatureDescriptor.FeatureId);
		variation = (variation < 0) ? 0 : variation;
		Image image = CanvasMain.FindControls<Image>("ImageButton" + avatarFeatureDescriptor.FeatureId).FirstOrDefault();
		if (image != null)
		{
			image.IsVisible = true;
			string imageName = variation.ToString();
			if (button == ButtonFlag)
			{
				imageName = GetFlagCode();
				Image flagBackground = CanvasMain.GetControlById<Image>("ImageFlagBackground");
				flagBackground.IsVisible = true;
			}
			else if (button == ButtonSkinTone)
			{
				imageName = (variation * 2 + AvatarPreferences.GetInstance().GetFeatureIndex(FeatureId.PlayerModel)).ToString();
			}
			else if (button == ButtonStartingNumber)
			{
				return;
			}
			AppGlobals.LogCategory(LogCat.GUI, "featureId " + avatarFeatureDescriptor.FeatureId + " value " + imageName);
			image.SetImage(GuiHelper.GetTextureImage(this, "Textures/Avatar/" + avatarFeatureDescriptor.FeatureId.ToString(string.Empty) + "/" + imageName + ".png", true));
		}
		else
		{
			AppGlobals.TraceWarningCategory(LogCat.GUI, "Image belonging to avatar button " + button.Id + " not set in flashbuilder", null);
		}
	}

	/// <summary>
	/// Counts a step for a new or null name and always waits for the end of the frame. From -2,
	/// "first dummy" gives -1 and "StepLoadGui" gives 0, while repeated
	/// "mSemaphoreSkierSceneLoaded" calls count once.
	/// </summary>
	private YieldInstruction NextStep(string step = null)
	{
		if (PendingStep != step || step == null)
		{
			PendingStep = step;
			StepIndex++;
		}
		return new WaitForEndOfFrame();
	}

	private void OnOpenButton(Button button)
	{
		OpenFeature((AvatarFeatureDescriptor)button.Tag);
	}

	private void OnDressColorButton(Button button)
	{
		OnDressColorPicked(button);
	}

	private void OnFemaleButton(Button button)
	{
		OnGenderPicked(button);
	}

	private void OnMaleButton(Button button)
	{
		OnGenderPicked(button);
	}

	private void OnStepButton(Button button)
	{
		ChangeStartingNumber(button);
	}

	private void OnJerseyButton(Button button)
	{
		OnJerseyButtonPressed(button);
	}

	private void OnSliderChanged(Slider slider)
	{
		UpdateStartingNumber(slider);
	}

	/// <summary>
	/// Cancel closes with cancel true; Okay closes with cancel false.
	/// </summary>
	private void OnCloseButton(Button button)
	{
		CloseFeature(ActiveFeature, button == ButtonCancel);
	}

	private void OnRandomizeButton(Button button)
	{
		RandomizeAll();
	}
}
