namespace Menus
{
	public interface ITypedControlHost : Ui.IControlHost
	{
		new event Ui.ContextHandler<ITypedControlHost> Activated;
	}
}
