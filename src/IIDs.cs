/*
 * Exposes the interface identifiers of several audio COM interfaces as Guid values, each read once
 * from the GUID the runtime reports for the interface type.
 */
using System;

namespace Evritra.Voice.Common
{
    public class IIDs
    {
        public IIDs()
        {

        }
        public static Guid IID_IAudioClient = typeof(IAudioClient).GUID;
        public static Guid IID_IAudioCaptureClient = typeof(IAudioCaptureClient).GUID;
        public static Guid IID_ISimpleAudioVolume = typeof(ISimpleAudioVolume).GUID;
        public static Guid IID_IAudioEndpointVolume = typeof(IAudioEndpointVolume).GUID;
        public static Guid IID_IAudioSessionManager2 = typeof(IAudioSessionManager2).GUID;
    }
}
