/*
 * Declares delegate types for callbacks: text transforms and messages, readiness, list and
 * completion notices, running an Action, and handling a packet; StringTransform alone returns a
 * value.
 */
using System;
using System.Collections.Generic;

namespace App.Metrics
{
    public delegate string StringTransform(string value);

    public delegate void MessageHandler(string message);

    public delegate void ReadyHandler();

    public delegate void ActionInvoker(Action action);

    public delegate void ListCallback(List<string> items);

    /// <summary>
    /// Succeeded and failed ids arrive as two separate sequences, together with a count and an
    /// array of the exceptions raised.
    /// </summary>
    public delegate void CompletionHandler(IEnumerable<long> completedIds, IEnumerable<long> failedIds, int count, Exception[] errors);

    public delegate void PacketHandler(Seldevel.PacketGenerator.PacketInformation packet);
}
