/*
 * Entity recording one logged action on a live share link: when it happened, from which IP
 * address, the action name and its log text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace SharedWebAPI.Models
{
  [Obfuscation(ApplyToMembers = true)]
  public class LiveShareHistory
  {

    [Key] // primary key
    public long DbId { get; set; }

    /// <summary>
    /// LinkId holds the referenced link's id, and Link is the navigation to that LiveShareLink.
    /// </summary>
    public long LinkId { get; set; }
    public virtual LiveShareLink Link { get; set; }

    public DateTime Date { get; set; }
    public string IPAddress { get; set; }
    public string Action { get; set; }
    public string LogText { get; set; }
  }
}
