/*
 * Wraps a page of TraceGraphRowDTO rows for one graph, together with its id, two speed thresholds,
 * a graph scale, a details object and paging numbers. It is also a MessagePack object keyed 0
 * through 7. Its Rows member nests the row type, whose own integer keys apply inside each element.
 */
using MessagePack;

namespace SharedWebAPI.Models
{
    [MessagePackObject]
    [global::System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class TraceGraphRowsDTO
    {
        private string _uniqueId;
        private int _warningSpeed;
        private int _badSpeed;
        private int _graphScale;
        /// <summary>
        /// Rows holds the caller's array reference. A null array and an empty one are both stored
        /// as given, and nothing checks their length against the page numbers.
        /// </summary>
        private TraceGraphRowDTO[] _rows;
        /// <summary>
        /// Details is declared as the base GridDetailsDTO, so it can hold a SummaryDetailsDTO or a
        /// TargetDetailsDTO.
        /// </summary>
        private GridDetailsDTO _details;
        /// <summary>
        /// No rule here keeps PageNumber within 1 to TotalPages or fixes whether pages count from 0
        /// or 1.
        /// </summary>
        private int _pageNumber;
        private int _totalPages;

        [Key(0)]
        public string UniqueID
        {
            get
            {
                return _uniqueId;
            }
            set
            {
                _uniqueId = value;
            }
        }
        [Key(1)]
        public int WarningSpeed
        {
            get
            {
                return _warningSpeed;
            }
            set
            {
                _warningSpeed = value;
            }
        }
        [Key(2)]
        public int BadSpeed
        {
            get
            {
                return _badSpeed;
            }
            set
            {
                _badSpeed = value;
            }
        }
        [Key(3)]
        public int GraphScale
        {
            get
            {
                return _graphScale;
            }
            set
            {
                _graphScale = value;
            }
        }
        [Key(4)]
        public TraceGraphRowDTO[] Rows
        {
            get
            {
                return _rows;
            }
            set
            {
                _rows = value;
            }
        }
        [Key(5)]
        public GridDetailsDTO Details
        {
            get
            {
                return _details;
            }
            set
            {
                _details = value;
            }
        }
        [Key(6)]
        public int PageNumber
        {
            get
            {
                return _pageNumber;
            }
            set
            {
                _pageNumber = value;
            }
        }
        [Key(7)]
        public int TotalPages
        {
            get
            {
                return _totalPages;
            }
            set
            {
                _totalPages = value;
            }
        }
    }
}
