/*
 * Describes one email recipient identified by a Guid made at construction, which equality and
 * hashing use.
 */
namespace CobraMote.Model
{
    using System;

    public class EmailUser
    {
        public EmailUser()
        {
            ID = Guid.NewGuid();
        }

        public virtual Guid ID { get; private set; }

        public virtual String EmailAddress { get; set; }

        public virtual String UserName { get; set; }

        /// <summary>
        /// Gives "UserName (EmailAddress)"; a null part becomes empty text in the result.
        /// </summary>
        public virtual String LookupName
        {
            get
            {
                return string.Format("{0} ({1})", UserName, EmailAddress);
            }
        }

        public override string ToString()
        {
            return LookupName;
        }

        /// <summary>
        /// Users with the same ID are equal whatever their name or address; anything that is not an
        /// EmailUser compares unequal through reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj is EmailUser)
            {
                EmailUser user = (EmailUser)obj;
                return user.ID == ID;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
    }
}
