using System;

namespace PaintBoll2
{
    #region Exported
    public enum AnimationType
    {
        Idle1,
        Idle2,
        Idle3,
        Idle4,
        Celebrate,
        Wave,
        Clap,
        Walk,
        Run,
        StrafeLeft,
        Throw,
        Kick,
        Jump,
        Punch,
        Push,
        Pull,
        Pickup,
        SwingClub,
    }
    #endregion

    /// <summary>
    /// The screens form a stack linked through Previous. The static Topmost is shared by every
    /// instance.
    /// </summary>
    public class Screen : IDisposable
    {
        #region Globals
        private static Screen Topmost;
        private Screen Previous;
        #endregion
        #region Public Interface

        public bool Active { get { return (Topmost == this); } }

        // True while this screen is in the stack, on top or anywhere below.
        private bool OnStack
        {
            get
            {
                for (Screen screen = Topmost; screen != null; screen = screen.Previous)
                    if (screen == this)
                        return true;
                return false;
            }
        }
        #endregion

        protected Screen()
        {
        }

        #region IDisposable

        public void Dispose()
        {
            // Pops this screen, and any above it, when it is in the stack, the bottom one
            // included. OnDisposing always runs.
            if (OnStack)
            {
                Deactivate();
            }

            this.OnDisposing();

        }
        #endregion
        #region Hooks

        public static void UpdateAll()
        {
            // Update the entire stack
            if (Topmost != null)
            {
                Topmost.Update();
            }

        }

        private void Update()
        {
            // Recurses to the bottom first, so screens update from the bottom up and the topmost
            // runs last.
            if (Previous != null)
            {
                Previous.Update();
            }

            this.OnUpdate();

        }

        public static void RenderAll()
        {
            // Render the entire stack
            if (Topmost != null)
            {
                Topmost.Render();
            }

        }

        private void Render()
        {
            // Recursion order means the topmost screen renders last and ends up drawn on top.
            if (Previous != null)
            {
                Previous.Render();
            }

            this.OnRender();

        }
        #endregion
        #region Activation

        public void Activate()
        {
            // A screen already in the stack leaves it first, with any above it, so that the
            // links never form a cycle.
            if (OnStack)
                Deactivate();

            // Place ourselves on the top of the stack
            Previous = Screen.Topmost;
            Screen.Topmost = this;

            // Inform the screens that we are behind now
            if (Previous != null)
            {
                // The old top hears OnDeactivate before the new one gets OnPushing and OnActivate.
                Previous.OnDeactivate();
            }

            // Inform ourselves that we are now at the top
            this.OnPushing();
            this.OnActivate();

        }

        public void Deactivate()
        {
            // Requires a non-null Topmost. Only the screen that was on top when this starts
            // receives OnDeactivate.
            Screen.Topmost.OnDeactivate();

            // Remove all the screens above us
            bool remove = true;

            while (remove)
            {
                // Checked before popping, so the pass that pops this screen is the last one. Every
                // popped screen gets OnPopping.
                remove = (Topmost != this);

                Screen.Topmost.OnPopping();

                Screen p = Topmost;
                Screen.Topmost = Screen.Topmost.Previous;
                // Unlinks each popped screen, so Dispose no longer sees it as being on the stack.
                p.Previous = null;

            }

            // Inform the now topmost screen that it is active
            if (Screen.Topmost != null)
            {
                Screen.Topmost.OnActivate();
            }

            // Remove ourselves from the stack
            Previous = null;

        }
        #endregion
        #region Overridables

        protected virtual void OnDisposing() { }
        protected virtual void OnPopping() { }
        protected virtual void OnPushing() { }

        protected virtual void OnUpdate() { }
        protected virtual void OnRender() { }

        protected virtual void OnActivate() { }
        protected virtual void OnDeactivate() { }
        #endregion
    }
}
