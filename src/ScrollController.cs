/*
 * Turns mouse drags into kinetic scrolling on an IScrollListener. OnMouseDown, OnMouseMove and
 * OnMouseUp must arrive in that order; moves add up the pointer deltas into velocity. A quick
 * release starts a UI timer that shrinks the vertical velocity each tick and reports
 * ScrollFinished at zero. StartFling runs a separate background thread that steps both axes by
 * fixed amounts. The velocity fields and the animationDone and isFlinging flags are shared between
 * these paths.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;

internal sealed class ScrollAnimator
{
    private object syncRoot = new object();
    private Thread flingThread;
    private System.Windows.Forms.Timer animationTimer;
    private IScrollListener target;
    private Point lastPoint;
    private int baseThreshold;
    private int thresholdX;
    private int thresholdY;
    private int pressTime;
    private int lastMoveTime;
    private bool isDragging;
    private int velocityX;
    private int velocityY;
    private bool animationDone;
    private bool isFlinging;
    /// <summary>
    /// Static, so every instance shares it. It is the pixels per fling step, multiplied by the
    /// truncated scale factor.
    /// </summary>
    public static int stepSize = 2;
    /// <summary>
    /// Milliseconds without a counted move after which a drag counts as paused. GetMoveTimeout
    /// picks one of the two.
    /// </summary>
    private int lowDpiTimeout = 330;
    private int highDpiTimeout = 280;
    private bool enabled = true;
    /// <summary>
    /// Starts true. OnMouseDown clears it and OnMouseUp sets it again, so a move with no press
    /// before it only records its position.
    /// </summary>
    private bool firstMove = true;
    public ScrollAnimator(IScrollListener listener)
    {
        this.target = listener;
        this.lastPoint = new Point(0, 0);
        this.enabled = true;
        // With a scale of 1.5 this gives (int)3.0 = 3 pixels. SetBaseThreshold later replaces both
        // with the same unscaled value.
        this.thresholdX = (int)(target.ScaleFactor.Width * 2f);
        this.thresholdY = (int)(target.ScaleFactor.Height * 2f);
        this.baseThreshold = 2;

        this.isDragging = false;
        this.pressTime = 0;
        this.lastMoveTime = 0;
        this.velocityY = 0;
        this.velocityX = 0;

        this.animationTimer = new System.Windows.Forms.Timer();
        this.animationTimer.Enabled = false;
        // A Windows Forms timer ticks on the UI thread, so StepY and the listener calls run there.
        this.animationTimer.Interval = 1;
        this.animationTimer.Tick += (sender, args) =>
        {
            if (this.target == null)
                return;
            StepY();
            if (animationDone)
            {
                target.ScrollFinished(ScrollEndKind.Normal);
                animationTimer.Enabled = false;
            }
        };
    }
    public int GetLowDpiTimeout()
    {
        return lowDpiTimeout;
    }
    public void SetLowDpiTimeout(int value)
    {
        lowDpiTimeout = value;
    }
    public int GetHighDpiTimeout()
    {
        return highDpiTimeout;
    }
    public void SetHighDpiTimeout(int value)
    {
        highDpiTimeout = value;
    }
    public IScrollListener GetTarget()
    {
        return target;
    }
    public void SetTarget(IScrollListener value)
    {
        target = value;
    }
    public bool IsEnabled()
    {
        return enabled;
    }
    public void SetEnabled(bool value)
    {
        enabled = value;
    }
    public int GetBaseThreshold()
    {
        return baseThreshold;
    }
    public void SetBaseThreshold(int value)
    {
        baseThreshold = value;
        thresholdX = baseThreshold;
        thresholdY = baseThreshold;
    }
    /// <summary>
    /// Stops the timer, zeroes velocity and restarts the move clock. When disabled it does nothing.
    /// </summary>
    public void StartTracking()
    {
        if (enabled)
        {
            this.StopAnimation();
            velocityY = 0;
            velocityX = 0;
            lastMoveTime = Environment.TickCount;
            isDragging = false;
        }
    }
    public void OnMouseDown(int x, int y)
    {
        if (target == null)
            return;
        lastPoint.X = x;
        lastPoint.Y = y;
        this.StartTracking();
        pressTime = Environment.TickCount;
        firstMove = false;
    }
    public void OnMouseMove(int x, int y)
    {
        if (target == null)
            return;
        if (enabled)
        {
            if (firstMove)
            {
                lastPoint.X = x;
                lastPoint.Y = y;
                firstMove = false;
                return;
            }
            int deltaY = y - lastPoint.Y;
            int deltaX = x - lastPoint.X;
            // Moves below the threshold on both axes do not update lastPoint, so small steps add
            // up. With a threshold of 2, a 1-pixel move is ignored and the next one measures 2.
            if (Math.Abs(deltaY) < thresholdY && Math.Abs(deltaX) < thresholdX)
            {
                return;
            }
            this.velocityY += deltaY;
            this.velocityX += deltaX;
            // A small vertical move after a pause longer than the timeout resets the velocity and
            // clears isDragging. This keeps the pause from feeding a fling.
            if (Math.Abs(deltaY) < 10 && Environment.TickCount - lastMoveTime > GetMoveTimeout())
            {
                this.velocityY = 0;
                this.velocityX = 0;
                lastMoveTime = Environment.TickCount;
                isDragging = false;
            }
            else
            {
                lastMoveTime = Environment.TickCount;
                isDragging = true;
            }
            lastPoint.X = x;
            lastPoint.Y = y;
            if (deltaY != 0)
            {
                // Content moves opposite to the pointer: dragging down 5 pixels calls ScrollY(-5).
                target.ScrollY(-deltaY);
            }
        }
    }
    public void OnMouseUp(int x, int y)
    {
        if (target == null)
            return;
        firstMove = true;
        if (enabled && isDragging)
        {
            // A release after such a pause ends the gesture without animation.
            if (Environment.TickCount - lastMoveTime > GetMoveTimeout())
            {
                this.StartTracking();
                target.ScrollFinished(ScrollEndKind.Fast);
                return;
            }
            int deltaY = y - lastPoint.Y;
            velocityY += deltaY;
            // Divides by whole 50 ms units since the last move. At 120 ms the divisor is 2, so 40
            // becomes 20. Under 50 ms there is no division.
            int divisor = (Environment.TickCount - lastMoveTime) / 50;
            if (divisor > 0)
            {
                velocityY /= divisor;
            }
            // Animation starts only if the whole press lasted under 500 ms.
            if (Environment.TickCount - pressTime < 500)
            {
                this.StartAnimation();
            }
            else
            {
                target.ScrollFinished(ScrollEndKind.Fast);
            }
        }
        else
        {
            target.ScrollFinished(ScrollEndKind.Fast);
        }
        isDragging = false;
    }
    public void StartFling(int x, int y)
    {
        velocityX = x;
        velocityY = y;
        isFlinging = true;
        StartFlingThread();
    }
    private void StartAnimation()
    {
        animationTimer.Enabled = true;
        animationDone = false;
    }
    private void StopAnimation()
    {
        animationTimer.Enabled = false;
    }
    private void RunDeceleration()
    {
        lock (syncRoot)
        {
            while (!animationDone)
            {
                StepX();
                StepY();
                Thread.Sleep(120);
            }
        }

        if (isFlinging)
        {
            isFlinging = false;
            target.TuneFinished();
            return;
        }
        target.ScrollFinished(ScrollEndKind.Normal);
    }
    private void StartFlingThread()
    {
        // Clears isFlinging, which FlingLoop checks, and joins the old thread before starting
        // another, so fling threads never overlap.
        if (flingThread != null)
        {
            this.StopAnimation();
            isFlinging = false;
            flingThread.Join();
        }
        isFlinging = true;
        flingThread = new Thread(new ThreadStart(FlingLoop));
        flingThread.Priority = ThreadPriority.Normal;
        // A background thread does not keep the process alive.
        flingThread.IsBackground = true;
        flingThread.Name = ResourceStrings.GetString(-1958816996);
        flingThread.Start();
    }
    /// <summary>
    /// The signs are captured once. Every 120 ms each axis moves by stepSize times the truncated
    /// scale, and its velocity moves that much toward zero. For example, velocityY 10 with stepSize
    /// 2 at scale 1 takes five iterations. The loop runs while either axis keeps its starting sign
    /// or isFlinging is cleared.
    /// </summary>
    private void FlingLoop()
    {
        int signX = Math.Sign(velocityX);
        int signY = Math.Sign(velocityY);
        while (isFlinging && (velocityY * signY > 0 || velocityX * signX > 0))
        {
            int step = signY * stepSize * (int)target.ScaleFactor.Height;
            target.ScrollY(step);
            velocityY -= step;
            step = -signX * stepSize * (int)target.ScaleFactor.Width;
            target.ScrollX(step);
            this.velocityX += step;
            Thread.Sleep(120);
        }
        isFlinging = false;
    }
    /// <summary>
    /// Returns 40% of the magnitude plus 1, truncated: 10 gives 5 and 1 gives 1.
    /// </summary>
    private int Decay(int value)
    {
        return (int)(Math.Abs(value) * 0.4f + 1f);
    }
    /// <summary>
    /// Scrolls by -velocityY, then moves the velocity toward zero by Decay. Starting at 10: it
    /// scrolls -10, -5, -2 and -1 as the velocity falls 5, 2, 1, 0. At 0 the velocity becomes 1,
    /// which overshoots, so it is reset to 0 and animationDone is set.
    /// </summary>
    private void StepY()
    {
        if (target == null)
            return;
        if (velocityY <= 0)
        {
            target.ScrollY(-velocityY);
            this.velocityY += Decay(velocityY);
            if (velocityY > 0)
            {
                this.velocityY = 0;
                animationDone = true;
                return;
            }
        }
        else if (velocityY >= 0)
        {
            target.ScrollY(-velocityY);
            this.velocityY -= Decay(velocityY);
            if (velocityY < 0)
            {
                this.velocityY = 0;
                animationDone = true;
                return;
            }
        }
        else
        {
            animationDone = true;
        }
    }
    /// <summary>
    /// Uses a gentler decay of a tenth plus 1, so 25 becomes 22.
    /// </summary>
    private void StepX()
    {
        if (velocityX < 0)
        {
            target.ScrollX(-velocityX);
            this.velocityX += Math.Abs(velocityX) / 10 + 1;
            if (velocityX > 0)
            {
                this.velocityX = 0;
                animationDone = true;
                return;
            }
        }
        else if (velocityX > 0)
        {
            target.ScrollX(-velocityX);
            this.velocityX -= Math.Abs(velocityX) / 10 + 1;
            if (velocityX < 0)
            {
                this.velocityX = 0;
                animationDone = false;
                return;
            }
        }
        else
        {
            animationDone = false;
        }
    }
    /// <summary>
    /// Only the vertical scale decides which timeout applies.
    /// </summary>
    private int GetMoveTimeout()
    {
        if (target.ScaleFactor.Height > 1f)
        {
            return highDpiTimeout;
        }
        return lowDpiTimeout;
    }
}
