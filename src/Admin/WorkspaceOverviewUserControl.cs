namespace WebContent.Admin
{
    using System.Windows.Forms;
    using System.Windows.Forms.Integration;
    using VideoOS.Platform;
    using VideoOS.Platform.Admin;

    /// <summary>
    /// Per-workspace overview pane. Hosts <see cref="WorkspaceOverviewPage"/>.
    /// </summary>
    public class WorkspaceOverviewUserControl : ItemNodeUserControl
    {
        /// <summary>
        /// Holds the WPF overview page inside this WinForms pane; it is kept so Dispose can release
        /// it with the control.
        /// </summary>
        private readonly ElementHost _host;

        /// <summary>
        /// Creates the reusable overview host.
        /// </summary>
        public WorkspaceOverviewUserControl()
        {
            // Fill docking on both this control and the host lets the embedded page track the pane
            // size.
            Dock = DockStyle.Fill;
            _host = new ElementHost
            {
                Dock = DockStyle.Fill,
                Child = new WorkspaceOverviewPage(),
                TabStop = false
            };
            Controls.Add(_host);
        }

        /// <summary>
        /// No item-specific wiring is required.
        /// </summary>
        public override void Init(Item item)
        {
        }

        /// <summary>
        /// VideoOS admin host lifecycle hook.
        /// </summary>
        public override void Close() 
        { 
        }

        /// <summary>
        /// Disposes the hosted WPF overview element.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed host disposal happens only on an explicit Dispose, never from the finalizer
            // path.
            if (disposing)
                _host?.Dispose();
            base.Dispose(disposing);
        }
    }
}
