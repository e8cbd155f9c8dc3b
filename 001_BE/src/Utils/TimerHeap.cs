/*
 * Runs callbacks when a clock, given as a function, reaches their due time. TimerQueue keeps its
 * timers in a list-based binary min-heap, with a dictionary beside it for lookup by id. Add pushes
 * a timer. Del only marks the timer and drops it from the dictionary; the heap entry is skipped
 * later, when it is popped. Tick pops every due timer, puts a repeating one back before running
 * its action, and so fires nothing unless it is called. TimerHeap wraps one static queue on real
 * milliseconds, and FrameTimerHeap.Tick does nothing.
 */
using System;
using System.Collections.Generic;

namespace Utils
{
    /// <summary>
    /// Timers kept in a binary min-heap ordered by due time (then by id, so equal times run in the
    /// order they were added). Tick runs every timer that is due; a timer with interval 0 runs once,
    /// any other repeats every interval units.
    /// </summary>
    internal class TimerQueue
    {
        class Timer
        {
            public uint id;
            public ulong due;
            public uint interval;
            public Action action;
            /// <summary>
            /// Set by Del, so that Tick discards the entry instead of searching the heap for it.
            /// </summary>
            public bool removed;
        }

        readonly List<Timer> heap = new List<Timer>();
        readonly Dictionary<uint, Timer> byId = new Dictionary<uint, Timer>();
        readonly Func<ulong> now;
        uint nextId;

        public TimerQueue(Func<ulong> now)
        {
            this.now = now;
        }

        static bool Before(Timer a, Timer b)
        {
            return a.due != b.due ? a.due < b.due : a.id < b.id;
        }

        void Swap(int i, int j)
        {
            Timer t = heap[i];
            heap[i] = heap[j];
            heap[j] = t;
        }

        /// <summary>
        /// Sifts the new entry up. The parent of index i is (i-1)/2, so index 5 compares with index
        /// 2.
        /// </summary>
        void Push(Timer t)
        {
            heap.Add(t);
            int i = heap.Count - 1;
            while (i > 0)
            {
                int parent = (i - 1) / 2;
                if (!Before(heap[i], heap[parent]))
                    break;
                Swap(i, parent);
                i = parent;
            }
        }

        /// <summary>
        /// Needs a non-empty heap. The last entry moves to the root and is swapped down with its
        /// earlier child (2i+1 or 2i+2) until neither child comes before it.
        /// </summary>
        Timer Pop()
        {
            Timer top = heap[0];
            int last = heap.Count - 1;
            heap[0] = heap[last];
            heap.RemoveAt(last);
            int i = 0;
            while (true)
            {
                int l = i * 2 + 1, r = l + 1, m = i;
                if (l < heap.Count && Before(heap[l], heap[m])) m = l;
                if (r < heap.Count && Before(heap[r], heap[m])) m = r;
                if (m == i)
                    break;
                Swap(i, m);
                i = m;
            }
            return top;
        }

        public uint Add(uint start, int interval, Action action)
        {
            // Ids start at 1 and wrap from uint.MaxValue back to 1, so 0 is never returned.
            nextId = nextId == uint.MaxValue ? 1 : nextId + 1;
            // An interval of zero or below is stored as 0, which makes a one-shot timer; start is
            // the delay from now.
            Timer t = new Timer { id = nextId, due = now() + start, interval = interval > 0 ? (uint)interval : 0, action = action };
            byId[t.id] = t;
            Push(t);
            return t.id;
        }

        public void Del(uint id)
        {
            Timer t;
            if (byId.TryGetValue(id, out t))
            {
                t.removed = true;
                byId.Remove(id);
            }
        }

        public void Tick()
        {
            ulong current = now();
            // A timer that is pushed back gets a due time of current plus at least 1, so it cannot
            // run twice within one Tick.
            while (heap.Count > 0 && heap[0].due <= current)
            {
                Timer t = Pop();
                if (t.removed)
                    continue;
                if (t.interval > 0)
                {
                    // The next due time counts from this tick, not from the old due time. Due
                    // 1000, interval 500, ticked at 1030 gives 1530.
                    t.due = current + t.interval;
                    Push(t);
                }
                else
                {
                    byId.Remove(t.id);
                }
                // The action runs after the timer is rescheduled, so it can Del its own id to stop
                // repeating. A thrown exception is logged and the loop goes on to the remaining
                // due timers.
                try
                {
                    if (t.action != null)
                        t.action();
                }
                catch (Exception ex)
                {
                    Logger.Critical(ex);
                }
            }
        }
    }

    /// <summary>Timers in real milliseconds (UnityEngine.Time.realtimeSinceStartup).</summary>
    public static class TimerHeap
    {
        /// <summary>
        /// Seconds times 1000, truncated; 2.5 s gives 2500.
        /// </summary>
        static readonly TimerQueue queue = new TimerQueue(() => (ulong)(UnityEngine.Time.realtimeSinceStartup * 1000.0));

        public static uint AddTimer(uint start, int interval, Action handler) { return queue.Add(start, interval, handler); }
        public static void DelTimer(uint timerId) { queue.Del(timerId); }
        public static void Tick() { queue.Tick(); }
    }

    /// <summary>Timers counted in frames; the game sets none, so the per-frame Tick has nothing to run.</summary>
    public static class FrameTimerHeap
    {
        public static void Tick()
        {
        }
    }
}
