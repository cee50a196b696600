// Stand-in for the MailChimp.Net package: list members kept in memory, by list and email.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using MailChimp.Net.Interfaces;
using MailChimp.Net.Models;

namespace MailChimp.Net.Models
{
    public enum Status
    {
        Undefined,
        Subscribed
    }

    public class Member
    {
        public string Id { get; set; }
        public string EmailAddress { get; set; }
        public Status Status { get; set; }
        public Status StatusIfNew { get; set; }
        public Dictionary<string, object> MergeFields { get; set; } = new Dictionary<string, object>();
    }
}

namespace MailChimp.Net.Interfaces
{
    public interface IMemberLogic
    {
        Task<bool> ExistsAsync(string listId, string subscriberHash);
        Task<Member> AddOrUpdateAsync(string listId, Member member);
        Task<Member> GetAsync(string listId, string subscriberHash);
    }

    public interface IMailChimpManager
    {
        IMemberLogic Members { get; }
    }
}

namespace MailChimp.Net
{
    public class MailChimpManager : IMailChimpManager
    {
        /// <summary>
        /// The API key is ignored and nothing goes over the network, whereas MailChimp.Net uses the
        /// key to reach and authenticate with Mailchimp's API.
        /// </summary>
        public MailChimpManager(string apiKey)
        {
        }

        public IMemberLogic Members { get; } = new MemberLogic();

        /// <summary>A member's id is the MD5 hash of the lower-case email.</summary>
        class MemberLogic : IMemberLogic
        {
            static readonly Dictionary<(string, string), Member> members = new Dictionary<(string, string), Member>();

            static string Hash(string email)
            {
                return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(email.ToLowerInvariant())).Select(b => b.ToString("x2")));
            }

            static string Key(string emailOrHash) => emailOrHash.Contains('@') ? Hash(emailOrHash) : emailOrHash;

            public Task<bool> ExistsAsync(string listId, string subscriberHash)
            {
                lock (members) { return Task.FromResult(members.ContainsKey((listId, Key(subscriberHash)))); }
            }

            public Task<Member> AddOrUpdateAsync(string listId, Member member)
            {
                lock (members)
                {
                    member.Id = Hash(member.EmailAddress);
                    if (!members.ContainsKey((listId, member.Id)))
                    {
                        member.Status = member.StatusIfNew;
                    }
                    members[(listId, member.Id)] = member;
                    return Task.FromResult(member);
                }
            }

            public Task<Member> GetAsync(string listId, string subscriberHash)
            {
                // A member not on the list gives null here, whereas MailChimp.Net raises
                // Mailchimp's not-found reply as an exception.
                lock (members) { return Task.FromResult(members.TryGetValue((listId, Key(subscriberHash)), out var m) ? m : null); }
            }
        }
    }
}
