/*
 * Extends GridDetailsDTO with a summary name, two flags and a host count, each a plain stored
 * value. Because TraceGraphRowsDTO.Details is typed as GridDetailsDTO, an instance of this class
 * can be placed there.
 */
namespace SharedWebAPI.Models
{
    [global::System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class SummaryDetailsDTO : GridDetailsDTO
    {
        private string _summaryName;
        private bool _canClose;
        private bool _isAllTargets;
        /// <summary>
        /// HostCount is set independently of IsAllTargets, and no count is derived from that flag.
        /// Zero or negative values are kept as given.
        /// </summary>
        private int _hostCount;

        public string SummaryName
        {
            get
            {
                return _summaryName;
            }
            set
            {
                _summaryName = value;
            }
        }

        public bool CanClose
        {
            get
            {
                return _canClose;
            }
            set
            {
                _canClose = value;
            }
        }

        public bool IsAllTargets
        {
            get
            {
                return _isAllTargets;
            }
            set
            {
                _isAllTargets = value;
            }
        }

        public int HostCount
        {
            get
            {
                return _hostCount;
            }
            set
            {
                _hostCount = value;
            }
        }
    }
}
