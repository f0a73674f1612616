/*
 * Describes a named speaker and its device model; since the constructor is protected, speakers are
 * made through CreateSpeaker, which sets the model to SP3, and each gets a new Guid.
 */
namespace CobraMote.Model
{
    using System;

    using CobraMote;

    public class Speaker
    {
        protected Speaker()
        {
            ID = Guid.NewGuid();            
        }

        public Guid ID { get; private set; }

        public string SpeakerName { get; set; }

        public CobraMoteDevice.DeviceModel SpeakerModel { get; set; }

        public static Speaker CreateSpeaker(string theSpeakerName)
        {
            return new Speaker 
            {
                SpeakerName = theSpeakerName,
                SpeakerModel = CobraMoteDevice.DeviceModel.SP3
            };
        }

        public override string ToString()
        {
            // For example, a speaker named Lobby gives "Lobby ( SP3 )".
            return SpeakerName + " ( " + SpeakerModel + " )";
        }        
    }
}
