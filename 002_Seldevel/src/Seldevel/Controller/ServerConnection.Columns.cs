using ErrorReporting;
using Seldevel.Model;

namespace Seldevel.Controller
{
    public partial class ServerConnection
    {
        /// <summary>
        /// The columns of a target's grid, with the engine's host statistics.
        /// </summary>
        public ColumnDefList TargetColumnDefs => GridVMFromGridType.Create(GridType.SingleTarget, License.EffectiveMode, PingServer.IsMagnetoEnabled(), AllStatDefs);

        /// <summary>
        /// The columns of a summary's grid.
        /// </summary>
        public ColumnDefList SummaryColumnDefs => GridVMFromGridType.Create(GridType.Summary, License.EffectiveMode, PingServer.IsMagnetoEnabled(), AllStatDefs);
    }
}
