// Example host: the calling program's part. It drives the Jabra plug-in with typed commands and plays headsets through the JabraSDK stand-in.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using HeadSets;
using HeadSets.Jabra;
using JabraSDK;

namespace HeadSetHost
{
    /// <summary>
    /// Reads one command per line from standard input and runs it against a JabraHeadSet or the
    /// stub's DeviceService. It then prints the first headset event and the result.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Printed for an unknown or empty command and after any exception.
        /// </summary>
        private const string Usage = "commands: init, close, vids, device VID PID, out, in, acceptout, acceptin, end, muteon, muteoff, plug ID NAME PATH [CONNECTIONTYPE] [ERRORSTATUS], unplug ID, press ID BUTTON VALUE";

        private static void Main()
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            var headSet = new JabraHeadSet();
            var devices = new Dictionary<int, Device>();
            // The handler sets this signal, and the loop waits on it after each command so that
            // the event line usually comes before the result line.
            var eventOccurred = new AutoResetEvent(false);
            headSet.HeadSetEventOccurred += (sender, eventType) =>
            {
                Console.WriteLine($"event: {(HeadSetEventType)eventType}");
                eventOccurred.Set();
            };

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var args = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var result = 0;
                // Clears a signal left by an event that came after the previous wait timed out, so
                // that event cannot release this command's wait.
                eventOccurred.Reset();
                try
                {
                    switch (args.FirstOrDefault())
                    {
                        case "init": result = headSet.Initialize(); break;
                        case "close": result = headSet.Complete(); break;
                        case "vids": Console.WriteLine(string.Join(", ", headSet.HeadSetVids)); break;
                        case "device": result = headSet.DeviceChanged(args[1], args[2]); break;
                        case "out": result = headSet.OutgoingCall(); break;
                        case "in": result = headSet.IncomingCall(); break;
                        case "acceptout": result = headSet.AcceptOutgoingCall(); break;
                        case "acceptin": result = headSet.AcceptIncomingCall(); break;
                        case "end": result = headSet.EndCall(); break;
                        case "muteon": result = headSet.MuteOn(); break;
                        case "muteoff": result = headSet.MuteOff(); break;
                        case "plug":
                            // The fourth and fifth words are optional and default to Direct and
                            // None. Enum.Parse needs an exact member name such as Indirect or
                            // DeviceError.
                            var device = new Device(int.Parse(args[1]), args[2], args[3])
                            {
                                DeviceConnectionType = Enum.Parse<DeviceConnectionType>(args.ElementAtOrDefault(4) ?? "Direct"),
                                ErrorStatus = Enum.Parse<ErrorStatus>(args.ElementAtOrDefault(5) ?? "None"),
                            };
                            devices[device.DeviceId] = device;
                            // DeviceService.Last is null until a ServiceFactory has created a
                            // service, so plugging before that throws.
                            DeviceService.Last.Plug(device);
                            break;
                        case "unplug":
                            // An unknown id leaves unplugged null, and that null is still handed
                            // to Unplug.
                            devices.Remove(int.Parse(args[1]), out var unplugged);
                            DeviceService.Last.Unplug(unplugged);
                            break;
                        // The id must have been plugged here or the lookup throws. VALUE goes
                        // through bool.Parse.
                        case "press": DeviceService.Last.Press(devices[int.Parse(args[1])], Enum.Parse<ButtonId>(args[2]), bool.Parse(args[3])); break;
                        default:
                            Console.WriteLine(Usage);
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    // Catches a missing word, a bad number or name, or a null service. The result
                    // line is skipped.
                    Console.WriteLine($"{ex.Message} {Usage}");
                    continue;
                }
                // A command that raises no event waits the full second.
                eventOccurred.WaitOne(1000);
                // result stays 0 for vids, plug, unplug and press, which return no code.
                Console.WriteLine($"result: {result}; {string.Join("; ", devices.Values)}");
            }
        }
    }
}
