/*
 * Runs create, update, delete and history operations on the comments of one session. Each method
 * parses the session web id and uses its id to fetch that session's collector through
 * GetCollectorBySessionId. Create, update and delete build a new comment object and pass it to the
 * collector's UpdateComment with a matching CommentAction. History filters and sorts the
 * collector's comments by date and maps them to DTOs. Dates are converted to UTC on the way in and
 * marked as UTC on the way out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using FluffySpoon.AspNet.LetsEncrypt;

using Microsoft.AspNetCore.Hosting;

using SharedWebAPI.Models;
using SharedWebAPI.Services;
namespace SelfHostedWebAPI.Services
{
    using Seldevel.Controller;
    using Seldevel.Model;





    using Utils;

    using Seldevel;

    using Microsoft.AspNetCore.Http;

    // Implements IWebDataService and acts in place of the core in a Self Hosted Web environment
    public partial class SelfHostedDataService : IWebDataService
    {


        #region Comments

        public async Task<CommentDTO> AddComment(CommentDTO newComment)
        {
            Targets.ParsedSessionId webId = Targets.ParsedSessionId.Parse(newComment.SessionWebId);
            Seldevel.Controller.ICollector collector = await GetCollectorBySessionId(webId.GetId());
            IcmpSockets.Comment comment = new IcmpSockets.Comment();
            comment.Text = newComment.Text;
            comment.Date = newComment.When.ToUniversalTime();
            comment.Acknowledged = false;
            // The collector returns the stored comment, whose CommentID is the identifier assigned
            // on creation.
            var testCmt = collector.UpdateComment(comment : (Seldevel.Model.IComment) comment, Seldevel.Model.CommentAction.Create);
            // The id goes back to the caller as text, so it can be sent later to UpdateComment or
            // DeleteComment.
            newComment.Id = testCmt.CommentID.ToString();
            return newComment;
        }


        public async Task UpdateComment(CommentDTO updatedComment)
        {
            Targets.ParsedSessionId webId = Targets.ParsedSessionId.Parse(updatedComment.SessionWebId);
            Seldevel.Controller.ICollector collector = await GetCollectorBySessionId(webId.GetId());
            IcmpSockets.Comment comment = new IcmpSockets.Comment();
            // A null Id throws before the collector is called, and text that is not a number makes
            // Convert.ToInt64 throw.
            comment.CommentID = (long) Convert.ToInt64(updatedComment.Id ?? throw new Exception(global::Strings.StringDecoder.GetString124()));
            comment.Text = updatedComment.Text;
            // Every update clears the acknowledged flag again.
            comment.Acknowledged = false;
            comment.Date = updatedComment.When.ToUniversalTime();
            collector.UpdateComment(comment : (Seldevel.Model.IComment) comment, Seldevel.Model.CommentAction.Update);
        }


        public async Task DeleteComment(string sessionWebId, long commentId)
        {
            Targets.ParsedSessionId webId = Targets.ParsedSessionId.Parse(sessionWebId);
            Seldevel.Controller.ICollector collector = await GetCollectorBySessionId(webId.GetId());
            IcmpSockets.Comment comment = new IcmpSockets.Comment();
            // A delete needs only the id, so no other field is set.
            comment.CommentID = (long) commentId;
            collector.UpdateComment(comment : (Seldevel.Model.IComment) comment, Seldevel.Model.CommentAction.Delete);
        }
        public async Task<IEnumerable<CommentDTO>> PullCommentHistory(string sessionWebId, DateTime startDate, DateTime endDate)
        {
            Targets.ParsedSessionId webId = Targets.ParsedSessionId.Parse(sessionWebId);
            Seldevel.Controller.ICollector? collector = await GetCollectorBySessionId(webId.GetId());
            // The range includes the start and excludes the end, so a comment at exactly 09:00 is
            // left out of an 08:00–09:00 query and falls in the next one.
            IEnumerable<Seldevel.Model.IComment> history = collector.GetComments().Where(cmt => cmt.Date >= startDate && cmt.Date < endDate).OrderBy(cmt => cmt.Date);
            // The query is lazy and runs when the caller enumerates it. SessionWebId is rebuilt
            // from the id alone, so it may not match the string that was passed in.
            return from cmt in history
            select
            new CommentDTO { Id = cmt.CommentID.ToString(), Text = cmt.Text, Type = "", When = DateTime.SpecifyKind(cmt.Date, DateTimeKind.Utc), ExtraAttributesJson = "", SessionWebId = new Targets.ParsedSessionId(webId.GetId(), default(int?)).Serialize() };
        }

        #endregion
        public enum UserPermissionType
        {
            None,
            ViewOnly,
            Edit
        }
    }
}
