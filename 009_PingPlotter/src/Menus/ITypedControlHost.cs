/*
 * Extends IControlHost with activated handlers typed to this interface.
 */
namespace Menus
{
	public interface ITypedControlHost : Ui.IControlHost
	{
		void AddActivatedHandler(Ui.ContextHandler<ITypedControlHost> handler);
		void RemoveActivatedHandler(Ui.ContextHandler<ITypedControlHost> handler);
	}
}
