/*
 * EventArgs that carries one typed value in Parameter.
 */
using System;

namespace Utils {
    public class EventArgs<T> : EventArgs {
        public T Parameter { get; set; }
        public EventArgs(T input) {
            Parameter = input;
        }
    }
}
