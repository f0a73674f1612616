/*
 * Receives the BandPass diagnostic strings; the method body is empty.
 */
using System;

namespace CobraMote.AmpControls
{
    public class Message
    {
        public static void StringSet(String message)
        {

        }
    }
}
