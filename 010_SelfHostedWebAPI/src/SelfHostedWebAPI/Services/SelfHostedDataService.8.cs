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


    using RemoteDevTools.Model;

    using Utils.Hasher;

    using RemoteDevTools.Service.Summary;

    using Utils;

    using Seldevel;

    using Microsoft.AspNetCore.Http;

    // Implements IWebDataService and acts in place of the core in a Self Hosted Web environment
    public partial class SelfHostedDataService : IWebDataService
    {


        #region Comments

        public async Task<CommentDTO> AddComment(CommentDTO newComment)
        {
            Targets.ParsedSessionId webId = Targets.ParsedSessionId.A(newComment.SessionWebId);
            Seldevel.Controller.ICollector collector = await GetCollectorBySessionId(webId.A());
            E.CommentUpdate comment = new E.CommentUpdate();
            comment.A(newComment.Text);
            comment.A(newComment.When.ToUniversalTime());
            comment.A(false);
            var testCmt = collector.UpdateComment(comment : (Seldevel.Model.IComment) comment, Seldevel.Model.CommentAction.Create);
            newComment.Id = testCmt.CommentID.ToString();
            return newComment;
        }


        public async Task UpdateComment(CommentDTO updatedComment)
        {
            Targets.ParsedSessionId webId = Targets.ParsedSessionId.A(updatedComment.SessionWebId);
            Seldevel.Controller.ICollector collector = await GetCollectorBySessionId(webId.A());
            E.CommentUpdate comment = new E.CommentUpdate();
            comment.A((long) Convert.ToInt64(updatedComment.Id ?? throw new Exception(Strings.StringDecoder.GetString124())));
            comment.A(updatedComment.Text);
            comment.A(false);
            comment.A(updatedComment.When.ToUniversalTime());
            collector.UpdateComment(comment : (Seldevel.Model.IComment) comment, Seldevel.Model.CommentAction.Update);
        }


        public async Task DeleteComment(string sessionWebId, long commentId)
        {
            Targets.ParsedSessionId webId = Targets.ParsedSessionId.A(sessionWebId);
            Seldevel.Controller.ICollector collector = await GetCollectorBySessionId(webId.A());
            E.CommentUpdate comment = new E.CommentUpdate();
            comment.A((long) commentId);
            collector.UpdateComment(comment : (Seldevel.Model.IComment) comment, Seldevel.Model.CommentAction.Delete);
        }
        public async Task<IEnumerable<CommentDTO>> PullCommentHistory(string sessionWebId, DateTime startDate, DateTime endDate)
        {
            Targets.ParsedSessionId webId = Targets.ParsedSessionId.A(sessionWebId);
            Seldevel.Controller.ICollector? collector = await GetCollectorBySessionId(webId.A());
            IEnumerable<Seldevel.Model.IComment> history = collector.GetComments().Where(cmt => cmt.Date >= startDate && cmt.Date < endDate).OrderBy(cmt => cmt.Date);
            return from cmt in history
            select
            new CommentDTO { Id = cmt.CommentID.ToString(), Text = cmt.Text, Type = "", When = DateTime.SpecifyKind(cmt.Date, DateTimeKind.Utc), ExtraAttributesJson = "", SessionWebId = new Targets.ParsedSessionId(webId.A(), default(int?)).B() };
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
