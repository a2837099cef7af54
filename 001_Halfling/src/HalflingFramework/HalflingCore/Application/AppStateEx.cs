using Halfling.Async;
using Halfling.Timing;
using System.Threading.Tasks;

namespace Halfling.Application;

/// <summary>
/// Extended version of <see cref="AppState"/> that provides extra virtual methods for extra events. For extra
/// information see <see cref="IAppStateEx"/>. Use this class preferably instead of inheriting directly from
/// <see cref="IAppStateEx"/>.
/// </summary>
public partial class AppStateEx : AppState, IAppStateEx
{
	/// <summary>
	/// Initializes a new instance of the <see cref="AppStateEx"/> class.
	/// </summary>
	/// <param name="fixedUpdateIntervalSeconds">For how many seconds the fixed updater should wait
	/// between successive <see cref="FixedUpdate"/> calls.</param>
	public AppStateEx(float fixedUpdateIntervalSeconds = 0.016666f) : base()
	{
		_inputTasks = new UntilValueTaskQueue<int>();
		_afterInputTasks = new UntilValueTaskQueue<int>();
		_drawTasks = new UntilValueTaskQueue<int>();
		_afterDrawTasks = new UntilValueTaskQueue<int>();
		_updateTasks = new UntilValueTaskQueue<int>();
		_afterUpdateTasks = new UntilValueTaskQueue<int>();
		_fixedUpdateTasks = new UntilValueTaskQueue<int>();
		_afterFixedUpdateTasks = new UntilValueTaskQueue<int>();
		FixedUpdater = new FixedUpdater((Time)fixedUpdateIntervalSeconds);
		_handleFixedUpdate = HandleFixedUpdate;
	}

	/// <summary>
	/// Can be used to await until the next input call.
	/// </summary>
	public Task UntilInput(int count = 1)
	{
		return _inputTasks.UntilDelta(count);
	}

	/// <summary>
	/// Can be used to await until the state finishes processing its input.
	/// </summary>
	public Task UntilAfterInput(int count = 1)
	{
		return _afterInputTasks.UntilDelta(count);
	}

	/// <summary>
	/// Can be used to await until the next draw call.
	/// </summary>
	public Task UntilDraw(int count = 1)
	{
		return _drawTasks.UntilDelta(count);
	}

	/// <summary>
	/// Can be used to await until the state finishes drawing.
	/// </summary>
	public Task UntilAfterDraw(int count = 1)
	{
		return _afterDrawTasks.UntilDelta(count);
	}

	/// <summary>
	/// Can be used to await until the next update call.
	/// </summary>
	public Task UntilUpdate(int count = 1)
	{
		return _updateTasks.UntilDelta(count);
	}

	/// <summary>
	/// Can be used to await until the state finishes updating on the current frame.
	/// </summary>
	public Task UntilAfterUpdate(int count = 1)
	{
		return _afterUpdateTasks.UntilDelta(count);
	}

	/// <summary>
	/// Can be used to await until the next fixed update call.
	/// </summary>
	public Task UntilFixedUpdate(int count = 1)
	{
		return _fixedUpdateTasks.UntilDelta(count);
	}

	/// <summary>
	/// Can be used to await until the state finishes updating on the current fixed update.
	/// </summary>
	public Task UntilAfterFixedUpdate(int count = 1)
	{
		return _afterFixedUpdateTasks.UntilDelta(count);
	}

	bool IAppState.KeepInLimbo => KeepInLimbo();
	bool IAppState.AlwaysUpdate => AlwaysUpdate();

	void IAppState.Pushed()
	{
		Pushed();
	}

	void IAppState.Popped()
	{
		Popped();
	}

	void IAppState.PushedDelayed()
	{
		PushedDelayed();
	}

	void IAppState.PoppedDelayed()
	{
		PoppedDelayed();
	}

	void IAppState.ActivatedDelayed()
	{
		ActivatedDelayed();
	}

	void IAppState.DeactivatedDelayed()
	{
		DeactivatedDelayed();
	}

	void IAppState.Input(StateMethodInvoker inputParent)
	{
		_inputTasks.Value++;
		Input(inputParent);
		_afterInputTasks.Value++;
	}

	void IAppState.Draw(StateMethodInvoker drawParent)
	{
		_drawTasks.Value++;
		Draw(drawParent);
		_afterDrawTasks.Value++;
	}

	void IAppState.Update(StateMethodInvoker updateParent)
	{
		FixedUpdater.Update(_handleFixedUpdate);
		_updateTasks.Value++;
		Update(updateParent);
		_afterUpdateTasks.Value++;
	}

	string IAppState.GetDebugText(DebugTextInvoker getParentDebugText)
	{
		return GetDebugText(getParentDebugText);
	}

	private void HandleFixedUpdate()
	{
		_fixedUpdateTasks.Value++;
		FixedUpdate();
		_afterFixedUpdateTasks.Value++;
	}

	/// <summary>
	/// For more information see <see cref="IAppState.Pushed"/>.
	/// </summary>
	protected virtual void Pushed()
	{ }

	/// <summary>
	/// For more information see <see cref="IAppState.Popped"/>.
	/// </summary>
	protected virtual void Popped()
	{ }

	/// <summary>
	/// For more information see <see cref="IAppState.PushedDelayed"/>.
	/// </summary>
	protected virtual void PushedDelayed()
	{ }

	/// <summary>
	/// For more information see <see cref="IAppState.PoppedDelayed"/>.
	/// </summary>
	protected virtual void PoppedDelayed()
	{ }

	/// <summary>
	/// For more information see <see cref="IAppState.ActivatedDelayed"/>.
	/// </summary>
	protected virtual void ActivatedDelayed()
	{ }

	/// <summary>
	/// For more information see <see cref="IAppState.DeactivatedDelayed"/>.
	/// </summary>
	protected virtual void DeactivatedDelayed()
	{ }

	/// <summary>
	/// Input processing for this state, called in an unspecified consistency within the game state.
	/// </summary>
	/// <param name="inputParent">Call this (or not) to continue processing input.</param>
	protected virtual void Input(StateMethodInvoker inputParent)
	{ }

	/// <summary>
	/// Drawing for this state. Make sure to call <paramref name="drawParent"/>, of the
	/// "all-states" drawing apply. Before calling this, game states are sorted by their
	/// <see cref="AppState.DrawPriority"/>.
	/// </summary>
	/// <param name="drawParent">Pass this as the parameter to the invocation of the relevant
	/// drawing operation. Not specifying this parent call, will disallow further states from
	/// drawing.</param>
	protected virtual void Draw(StateMethodInvoker drawParent)
	{ }

	/// <summary>
	/// Called in every frame update.
	/// </summary>
	/// <param name="updateParent">Pass this as the parameter to the invocation of other game states'
	/// update methods. Do not specify this parent call, will disallow further state updating.</param>
	protected virtual void Update(StateMethodInvoker updateParent)
	{ }

	/// <summary>
	/// Called in a fixed physics update interval.
	/// </summary>
	protected virtual void FixedUpdate()
	{ }

	/// <summary>
	/// Retrieves debug text.
	/// </summary>
	/// <param name="getParentDebugText">Returns the lines of text of the parents.</param>
	/// <returns>The lines of text.</returns>
	protected virtual string GetDebugText(DebugTextInvoker getParentDebugText)
	{
		return null;
	}

	/// <summary>
	/// For more information see <see cref="IAppState.KeepInLimbo"/>.
	/// </summary>
	/// <returns><see langword="true"/> if the manager should be in limbo, otherwise <see langword="false"/>.</returns>
	protected virtual bool KeepInLimbo()
	{
		return false;
	}
	
	/// <summary>
	/// For more information see <see cref="IAppState.AlwaysUpdate"/>.
	/// </summary>
	/// <returns><see langword="true"/>, if the state should remain updatable during limbo, even without
	/// pushed states underneath it.</returns>
	protected virtual bool AlwaysUpdate()
	{
		return false;
	}
}
