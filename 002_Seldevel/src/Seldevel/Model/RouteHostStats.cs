using ErrorReporting;
using IcmpSockets;
using Remoting;

namespace Seldevel.Model
{
	/// <remarks>Remoted</remarks>
    [Contract(1)]
    public interface IRouteHostStat
    {
        T GetValue<T>(ColumnToken<T> columnType, T defaultValue = default(T));
        T GetValue<T>(IHostStatDef columnType, T defaultValue = default(T));
        void SetValue<T>(ColumnToken<T> columnType, T value);
        void SetValue(IHostStatDef columnType, object value);
        void ClearStats();
    }

	/// <remarks>Remoted</remarks>
    [Contract(1)]
    public interface IRouteHostStats
    {
        void SetStatDefs(StatDefinitionList statDefs);
    }
}
