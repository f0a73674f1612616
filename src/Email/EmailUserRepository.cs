/*
 * Keeps e-mail recipients in an in-memory set that the constructor fills from an XML file in the
 * application's base directory. Each add that changes the set and each delete that removes
 * something rewrites the whole file, with one element per user holding its username and address;
 * the ID is not stored. Reading prohibits DTDs and logs any failure instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using CobraMote.Infrastructure;
using CobraMote.Model;
using System.IO;

namespace CobraMote.Email
{
    /// <summary>
    /// Represents the default implementation of <see cref="IEmailUserRepository"/>.  Uses a
    /// flat XML file to store EmailUser objects.
    /// </summary>
    public class EmailUserRepository : IEmailUserRepository
    {
        private string mDataFile;
        private HashSet<EmailUser> mUserList;


        public EmailUserRepository()
        {
            LoadEmailUsers();
        }

        /// <summary>
        /// Loads email usernames and associated email addresses
        /// into memory from an XML file.
        /// </summary>
        private void LoadEmailUsers()
        {
            // The file name is fixed in the base directory, so every instance reads and writes the
            // same file.
            mDataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EmailUsers.xml.sdf");
            mUserList = new HashSet<EmailUser>();
            Deserialize();
        }

        public override void AddEmailUser(EmailUser userToAdd)
        {
            if(userToAdd == null)
                throw new ArgumentNullException("userToAdd");

            // Duplicates by the set's equality are ignored and leave the file untouched.
            if (mUserList.Contains(userToAdd)) return;
            mUserList.Add(userToAdd);
            Serialize();
        }



        public override void DeleteEmailUser(EmailUser userToDelete)
        {
            if(userToDelete == null)
                throw new ArgumentNullException("userToDelete");

            // The set lookup must succeed first; then all stored users with the same ID are
            // removed, and the file is rewritten only when at least one was.
            if(!mUserList.Contains(userToDelete))return;

            if(mUserList.RemoveWhere(storedUser => storedUser.ID == userToDelete.ID) > 0)
            {
                Serialize();
            }
        }

        public override bool ContainsEmailUser(EmailUser userToFind)
        {
            if(userToFind == null)
                throw new ArgumentNullException("userToFind");
            // Matches by ID only, not by the set's equality.
            return mUserList.Any(storedUser => storedUser.ID == userToFind.ID);
        }

        public override IEnumerable<EmailUser> GetEmailUserList()
        {
            // Returns a copy, so a list already handed out does not change with later adds or
            // deletes.
            return new List<EmailUser>(mUserList);
        }


        #region XmlSerializationRegion

        private void Serialize()
        {
            var document = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XElement("emailUsers", from user in mUserList
                                               select new XElement("emailUser",
                                                                   new XAttribute("username",
                                                                                  user.UserName),
                                                                   new XAttribute("emailAddress",
                                                                                  user.EmailAddress))));
            document.Save(mDataFile);
        }

        private void Deserialize()
        {
            // With no file the list stays empty and nothing is logged.
            if (!File.Exists(mDataFile)) return;

            try
            {
                // A document containing a DTD throws here and ends up in the catch; the null
                // resolver fetches no external resources.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                XDocument document;
                using (XmlReader reader = XmlReader.Create(mDataFile, settings))
                    document = XDocument.Load(reader);
                var tempEmailUserList = from user in document.Descendants("emailUser")
                                        select new EmailUser
                                                   {
                                                       // A missing attribute casts to null rather than
                                                       // throwing.
                                                       UserName = (string)user.Attribute("username"),
                                                       EmailAddress = (string)user.Attribute("emailAddress")
                                                   };
                foreach (EmailUser emailUser in tempEmailUserList)
                {
                    mUserList.Add(emailUser);
                }
            }
            catch (Exception ex)
            {
                // Users added before the error stay in the list.
                new NLogLoggerService().Error("Error reading email list.", ex);
            }
        }

        #endregion
    }
}
