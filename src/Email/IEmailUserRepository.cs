using System.Collections.Generic;
using CobraMote.Model;

namespace CobraMote.Email
{
    /// <summary>
    /// Represents a repository for managing a collection of EmailUser objects. This
    /// object is to be used for notifying various users via email, in the event of
    /// an alert.
    /// </summary>
    public abstract class IEmailUserRepository
    {
        /// <summary>
        /// Adds an EmailUser to the repository if the user is not already a member.
        /// </summary>
        /// <param name="userToAdd">The user to be added to the repository.</param>
        public abstract void AddEmailUser(EmailUser userToAdd);

        /// <summary>
        /// Checks to see if a particular EmailUser exists w/in the repository.
        /// </summary>
        /// <param name="userToFind">The user to search for</param>
        /// <returns></returns>
        public abstract bool ContainsEmailUser(EmailUser userToFind);

        /// <summary>
        /// Removes an EmailUser from the repository if the user exists. 
        /// </summary>
        /// <param name="userToDelete">The user to be deleted from the repository.</param>
        public abstract void DeleteEmailUser(EmailUser userToDelete);

        /// <summary>
        /// Returns the EmailUser list as a <see cref="IEnumerable{EmailUser}"/> object. 
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerable<EmailUser> GetEmailUserList();
    }
}
