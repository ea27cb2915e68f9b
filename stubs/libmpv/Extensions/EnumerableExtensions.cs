// Stand-in for the collection helpers of the mpv wrapper library (libmpv.Extensions), which is not part
// of this program's source. Written from the callers in src/. Cancellation ends a loop quietly: items
// not yet reached are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace libmpv.Extensions
{
    public static class AsyncEnumerableExtensions
    {
        /// <summary>Runs the action for each item with its number, counting from startIndex.</summary>
        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T, int> action, int startIndex, CancellationToken ct)
        {
            if (source == null) return;
            int index = startIndex;
            foreach (T item in source)
            {
                if (ct.IsCancellationRequested) return;
                action(item, index++);
            }
        }

        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T> action, CancellationToken ct = default)
        {
            if (source == null) return;
            foreach (T item in source)
            {
                if (ct.IsCancellationRequested) return;
                action(item);
            }
        }

        public static void ForEachEnumerable(this IEnumerable source, Action<object> action, CancellationToken ct = default)
        {
            if (source == null) return;
            foreach (object item in source)
            {
                if (ct.IsCancellationRequested) return;
                action(item);
            }
        }

        /// <summary>Runs body for each item of type T with its position in the list, at most maxThread at a time.</summary>
        public static Task ForEachAsync<T>(this IList source, Func<T, int, Task> body, int maxThread = 1, CancellationToken ct = default)
        {
            var jobs = new List<Func<Task>>();
            for (int i = 0; source != null && i < source.Count; i++)
            {
                if (source[i] is T item)
                {
                    int index = i;
                    jobs.Add(() => body(item, index));
                }
            }
            return RunAsync(jobs, maxThread, ct);
        }

        /// <summary>Runs body for each item, at most maxThread at a time, handing it the token.</summary>
        public static Task ParallelForEachAsync<T>(this IEnumerable<T> source, Func<T, CancellationToken, Task> body, int maxThread = 2, CancellationToken ct = default)
        {
            var jobs = new List<Func<Task>>();
            if (source != null)
            {
                foreach (T item in source)
                {
                    jobs.Add(() => body(item, ct));
                }
            }
            return RunAsync(jobs, maxThread, ct);
        }

        private static async Task RunAsync(List<Func<Task>> jobs, int maxThread, CancellationToken ct)
        {
            using (var gate = new SemaphoreSlim(Math.Max(1, maxThread)))
            {
                var running = new List<Task>();
                foreach (Func<Task> job in jobs)
                {
                    await gate.WaitAsync();
                    if (ct.IsCancellationRequested)
                    {
                        gate.Release();
                        break;
                    }
                    running.Add(RunOneAsync(job, gate, ct));
                }
                await Task.WhenAll(running);
            }
        }

        private static async Task RunOneAsync(Func<Task> job, SemaphoreSlim gate, CancellationToken ct)
        {
            try
            {
                await job();
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // the loop was cancelled: the item ends with it
            }
            finally
            {
                gate.Release();
            }
        }
    }

    public static class EnumerableExtensions
    {
        public static int IndexOfEnumerable<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (T item in source)
            {
                if (predicate(item)) return index;
                index++;
            }
            return -1;
        }

        public static int IndexOfEnumerable(this IEnumerable source, Func<object, bool> predicate)
        {
            int index = 0;
            foreach (object item in source)
            {
                if (predicate(item)) return index;
                index++;
            }
            return -1;
        }

        public static bool AnyEnumerable<T>(this IEnumerable<T> source, Func<T, bool> predicate) =>
            source != null && source.IndexOfEnumerable(predicate) != -1;

        public static T FirstOrDefaultEnumerable<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            foreach (T item in source)
            {
                if (predicate(item)) return item;
            }
            return default;
        }

        /// <summary>The items from index to the end; an empty list when index is outside the list.</summary>
        public static List<T> GetSafeRange<T>(this List<T> source, int index) =>
            source == null || index < 0 || index >= source.Count ? new List<T>() : source.GetRange(index, source.Count - index);
    }
}
