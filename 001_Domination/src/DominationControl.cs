using System.Windows.Forms;

namespace Domination
{
	public sealed partial class DominationControl
	{
		/// <summary>
		/// Creates the client's main form as a borderless child filling the control, and the
		/// wrappers the interfaces hand out. The wrappers the form uses while making its controls
		/// are given to it before its window exists.
		/// </summary>
		public DominationControl()
		{
			AssemblyResolver.addResolveHadler();

			dominationControlInternal = new DominationControlInternal();
			logControl = new LogWrapper(dominationControlInternal);
			playController = new PlayController(dominationControlInternal);
			toolBar = new ToolBar();
			currentViewManager = new Domination.View.CurrentViewManager(dominationControlInternal);
			dominationControlInternal.LogWrapper = logControl;
			dominationControlInternal.PlayController = playController;
			dominationControlInternal.ToolBar = toolBar;
			dominationControlInternal.CurrentViewManager = currentViewManager;

			objectInspector = new ObjectInspector(dominationControlInternal);
			miscUtils = new MiscUtils(dominationControlInternal, stretcher, titles);
			project = new ProjectWrapper(dominationControlInternal);
			ptzCommandDispatcher = new PTZCommandDispatcher(dominationControlInternal);
			localSecurityManager = new LocalSecurityManager(dominationControlInternal);
			OneSHelper = new Imp.OneSHelper(диспетчерСерверов, dominationControlInternal, playController, dominationControlInternal.подключитьСервер);

			dominationControlInternal.TopLevel = false;
			dominationControlInternal.FormBorderStyle = FormBorderStyle.None;
			dominationControlInternal.Dock = DockStyle.Fill;
			Controls.Add(dominationControlInternal);
			dominationControlInternal.Show();
		}
	}
}
