/*
 * Shows queued notifications one at a time in a dialog that slides from an off-screen resting
 * position to its layout position, holds there, then slides back. Callers enqueue data, and the
 * first entry attaches the state, whose OnEnter shows the first entry or closes when the queue is
 * empty. UpdateOrdered moves the slide each frame and counts down the hold. When a slide back to
 * the resting position ends, stopAnimation pulls the next entry through updateNotification or
 * closes the state. The layout is read again when it is missing or after the screen size has
 * changed.
 */
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Utilities;
using Canvas = Magic.Gui.Unity.Controls.Canvas;
using Image = Magic.Gui.Unity.Controls.Image;
using Text = Magic.Gui.Unity.Controls.Text;

public class StateNotificationPopup : State
{
    public const int ACHIEVEMENT_TOURNAMENT_ATTENDED = 39;
    private const int ANIMATION_DURATION_PER_STEP = 5;
    /// <summary>
    /// Seconds a slide takes. Each frame moves deltaTime divided by this share of the full
    /// distance; for example, 300 px at 0.03 s per frame moves 30 px a frame and arrives after 10
    /// frames.
    /// </summary>
    private const float ANIMATION_OPEN_TIME = 0.3f;
    /// <summary>
    /// Seconds the dialog stays out. The countdown starts when an entry is shown, so it includes
    /// the slide-in time.
    /// </summary>
    private const int OPEN_DURATION = 4;

    public Canvas CanvasContent;
    public Canvas CanvasDialog;
    public Image ImageIcon;

    public Text TextDesc;

    public Label LabelStage;

    private Queue<NotificationData> notifications = new Queue<NotificationData>();

    // Animation variables
    private bool animating;
    /// <summary>
    /// A value of zero or less means no previous frame, so the next UpdateOrdered measures a delta
    /// of zero instead of the time since the last use.
    /// </summary>
    private float lastUpdateTime = -1;
    private Vector2 openAnimationStart;
    private Vector2 openAnimationEnd;
    private Vector2 openAnimationDistance;
    private Vector2 openPosition;
    private Vector2 sleepOverPosition;
    /// <summary>
    /// A value of -1 means no hold is counting down.
    /// </summary>
    private float openDuration = -1;
    private float originalPosition;
    private Vector2 screenResolution;
    private bool resolutionChanged;

    #region Properties

    #endregion

    public override void OnEnter()
    {
        // Call the base method which enables all children
        base.OnEnter();

        screenResolution = new Vector2(ScreenManager.Width, ScreenManager.Height);
        
        if (updateNotification() == false)
        {
            Close();
        }
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        if (lastUpdateTime <= 0f)
        {
            lastUpdateTime = AppGlobals.AppTimeSeconds();
        }

        float deltaTime = AppGlobals.AppTimeSeconds() - lastUpdateTime;
        lastUpdateTime = AppGlobals.AppTimeSeconds();

        if (animating)
        {
            float newX = openAnimationStart.x + (deltaTime / ANIMATION_OPEN_TIME) * openAnimationDistance.x;
            // openAnimationStart is moved to the new position every frame, while the distance
            // stays fixed from animateTo, so the motion keeps a steady speed.
            float newY = openAnimationStart.y + (deltaTime / ANIMATION_OPEN_TIME) * openAnimationDistance.y;

            // Clamp to valid rectangle
            float minY = openAnimationStart.y < openAnimationEnd.y ? openAnimationStart.y : openAnimationEnd.y;
            // Clamping to the box between start and end keeps the last step from overshooting. It
            // also lets the equality test below match the end exactly.
            float maxY = minY != openAnimationStart.y ? openAnimationStart.y : openAnimationEnd.y;
            float minX = openAnimationStart.x < openAnimationEnd.x ? openAnimationStart.x : openAnimationEnd.x;
            float maxX = minX != openAnimationStart.x ? openAnimationStart.x : openAnimationEnd.x;

            newY = Mathf.Clamp(newY, minY, maxY);
            newX = Mathf.Clamp(newX, minX, maxX);

            CanvasDialog.SetX(newX);
            CanvasDialog.SetY(newY);

            openAnimationStart.x = newX;
            openAnimationStart.y = newY;

            if (openAnimationStart == openAnimationEnd)
            {
                stopAnimation(openAnimationStart);
            }
        }

        if(openDuration > 0f)
        {
            openDuration -= deltaTime;

            // Resetting to -1 makes the slide-out start once per entry instead of on every later
            // frame.
            if (openDuration <= 0f)
            {
                openDuration = -1f;
                animateTo(sleepOverPosition);
            }
        }
    }
    
    public void ClearQueue()
    {
        notifications.Clear();
    }

    /// <summary>
    /// Enqueues a completely new <see cref="NotificationData" />
    /// </summary>
    /// <returns><code>true</code> if added, otherwise false</returns>
    public bool ShowNotification(string text, string assetName)
    {
        // Counts only waiting entries; the one on screen has already been dequeued, so up to six
        // can be held in total.
        int capacity = 5;
        if (notifications.Count >= capacity)
        {
            return false;
        }

        var notification = new NotificationData();
        notification.Message = text;
        notification.IconPath = assetName;

        EnqueueNotification(notification);

        return true;
    }

    /// <summary>
    /// Enqueues a <see cref="NotificationData" /> instance
    /// </summary>
    public void EnqueueNotification(NotificationData notification)
    {
        if (notification == null)
        {
            return;
        }

        notifications.Enqueue(notification);

        // Attaching runs OnEnter, which shows this entry right away. If the state is already
        // attached, the entry waits until the current one has slid out.
        if (IsAttached() == false)
        {
            ControlNode.Instance.AddChild(this);
        }
    }

    private void animateTo(Vector2 endPosition)
    {
        // Starts from the dialog's current bounds, so a slide that begins while another is still
        // running continues from where the dialog is.
        openAnimationStart = new Vector2(CanvasDialog.Bounds.x, CanvasDialog.Bounds.y);
        openAnimationEnd = endPosition;
        openAnimationDistance = openAnimationEnd - openAnimationStart;

        animating = true;
    }

    public void RebuildDialog()
    {
        screenResolution = new Vector2(ScreenManager.Width, ScreenManager.Height);
        resolutionChanged = false;

        // Call the base method to get all children for the read resource
        GuiLayout childrenRoot = GuiReader.ReadRoot(this, "StateNotificationPopup");
        SetGuiLayout(childrenRoot);

        RootControl.HandleControlNotClicked();

        // The layout's own y becomes the open position, while the resting position sits one dialog
        // height below zero.
        originalPosition = CanvasDialog.Bounds.y;
        sleepOverPosition = new Vector2(CanvasDialog.Bounds.x, -CanvasDialog.Bounds.height);

        AppGlobals.TraceCategory(LogCat.GUI, "(Re)creating Notification Dialog!", null);
    }

    /// <summary>
    /// Updates the notification popup
    /// </summary>
    private bool updateNotification()
    {
        // Check if queue not empty
        if (notifications.Count == 0)
        {
            return false;
        }

        // Discards the time spent before this entry, so the first frame of its slide does not
        // jump.
        lastUpdateTime = -1;
        // The hold restarts for every notification.
        openDuration = OPEN_DURATION;

        NotificationData notification = notifications.Dequeue();

        if (notification == null)
        {
            AppGlobals.TraceWarningCategory(LogCat.DEFAULT, "StateNotificationPopup: Notification is null", null);
            Close();
            return false;
        }

        // Once set, the flag stays true until RebuildDialog resets it after reading the layout
        // again.
        if (resolutionChanged == false)
        {
            if (screenResolution.x != ScreenManager.Width || screenResolution.y != ScreenManager.Height)
            {
                resolutionChanged = true;
            }
        }

        if (RootControl == null || resolutionChanged == true)
        {
            RebuildDialog();
        }

        openPosition = new Vector2(CanvasDialog.Bounds.x, originalPosition);

        // Load icon texture
        if (!string.IsNullOrEmpty(notification.IconPath))
        {
            var sprite = AssetBundleManager.LoadAsset(this, notification.IconPath, true) as Texture2D;

            ImageIcon.SetImage(sprite);
        }

        // Set text
        TextDesc.Text = notification.Message;

        LabelStage.Text = notification.StageName;
        LabelStage.IsVisible = !string.IsNullOrEmpty(notification.StageName);

        CanvasDialog.IsVisible = true;
        // Placed at the resting position first, so every entry slides in from the same spot.
        CanvasDialog.SetX(sleepOverPosition.x);
        CanvasDialog.SetY(sleepOverPosition.y);

        // Slides the dialog from the resting position up to the open position.
        animateTo(openPosition);

        return true;
    }

    private void stopAnimation(Vector2 animationEnd)
    {
        animating = false;

        // Only a slide that ends at the resting position moves on to the next entry. A slide that
        // ends at the open position just stops, leaving the hold countdown to start the slide-out.
        if (animationEnd == sleepOverPosition && updateNotification() == false)
        {
            Close();
        }
    }

    public class NotificationData
    {
        public string Message;
        public string IconPath;
        public string StageName;
    }
}
