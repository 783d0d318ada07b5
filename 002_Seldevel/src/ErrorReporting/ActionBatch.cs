/*
 * Stores a payload byte array next to a list of actions. Run calls every action even after one
 * throws, then rethrows the errors it collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ErrorReporting {
    public class ActionBatch {
        readonly byte[] payload;

        readonly List<Action> actions = new List<Action>();

        public byte[] GetPayload() => this.payload;
        public ActionBatch(byte[] payload, IEnumerable<Action> actions) {
            this.payload = payload;
            this.actions.AddRange(actions);
        }
        public void Run() {
            var errors = new List<Exception>();
            foreach (var action in actions)
            {
                try { action(); }
                catch(Exception ex) { errors.Add(ex); }
            }
            // A single failure is rethrown as itself, not wrapped. Two or more failures become one
            // AggregateException, in the order the actions ran.
            if (errors.Count == 1)
            {
                throw errors.First();
            }
            if (errors.Any())
            {
                throw new AggregateException(errors);
            }
        }
    }
}
