using System.Collections.Generic;

namespace CobraMote.Model
{
    /// <summary>
    /// Represents a repository for managing a collection of Group objects - virtual
    /// groups consisting of arbitrary lists of Zone objects.  These may be represented
    /// in the GUI as an aggregation of speakers from various locations.
    /// </summary>
    public abstract class IGroupRepository
    {
        /// <summary>
        /// Adds a Group to the repository if the group is not already a member.
        /// </summary>
        /// <param name="groupToAdd">The group to be added to the repository.</param>
        public abstract void AddGroup(Group groupToAdd);

        /// <summary>
        /// Checks to see if a particular group exists w/in the repository.
        /// </summary>
        /// <param name="groupToFind">The group to search for.</param>
        /// <returns></returns>
        public abstract bool ContainsGroup(Group groupToFind);

        /// <summary>
        /// Removes a Group from the repository if the group exists.
        /// </summary>
        /// <param name="groupToDelete">The group to be deleted from the repository.</param>
        public abstract void DeleteGroup(Group groupToDelete);

        /// <summary>
        /// Returns the group list as a <see cref="IEnumerable{Group}"/> object.
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerable<Group> GetGroupList();

        /// <summary>
        /// Writes modifications to an existing group to the repository's backing storage.
        /// </summary>
        /// <param name="groupToUpdate">The group whose modifications we want to write onto the repository's backing store.</param>
        public abstract void UpdateGroup(Group groupToUpdate);
       
    }
}
