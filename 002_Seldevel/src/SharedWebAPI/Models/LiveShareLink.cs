using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace SharedWebAPI.Models
{
  /// <summary>
  /// A link that shows one summary to anyone holding its id and password, while active and not expired.
  /// </summary>
  [Obfuscation(ApplyToMembers = true)]
  public class LiveShareLink
  {

    [Key] // primary key
    public long DbId { get; set; }

    public string ShareId { get; set; }
    public string SecurePW { get; set; }
    public string SummaryID { get; set; }
    public string DisplaySnapshotJson { get; set; }
    public bool Active { get; set; }
    public string Description { get; set; }
    public string Notes { get; set; }
    public DateTime CreationDate { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public string CreatedByUser { get; set; }
  }
}
