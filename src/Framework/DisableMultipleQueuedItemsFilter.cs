/*
 * A Hangfire client and server filter that lets only one copy of an identical job wait in the
 * queue. On creation it hashes the job's type, method and JSON arguments into a mark, cancels if a
 * hash under that key exists, and otherwise writes one and keeps the mark as a job parameter. When
 * the job starts, the hash is removed, so the same job can be queued again while the first runs.
 */
using Hangfire.Client;
using Hangfire.Common;
using Hangfire.Server;
using GALREVAN.Framework.Common;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace GALREVAN.Framework.Hangfire
{
    /// <summary>
    /// Cancels creating a job equal to one still queued; the mark is cleared when that job starts.
    /// </summary>
    public class DisableMultipleQueuedItemsFilter : JobFilterAttribute, IClientFilter, IServerFilter
    {
        private const string MarkParameter = "QueuedMark";
        private static readonly TimeSpan LockTimeout = TimeSpan.FromSeconds(10);

        public void OnCreating(CreatingContext context)
        {
            var job = context.Job;
            // Any argument difference, such as another file name, gives another mark.
            var mark = $"queued-job:{$"{job.Type.FullName}.{job.Method.Name}({JsonSerializer.Serialize(job.Args)})".GenerateGuidFromString()}";
            using (context.Connection.AcquireDistributedLock(mark, LockTimeout))
            {
                // GetAllEntriesFromHash returns null for a missing hash; the lock keeps this check
                // and the write from interleaving with another client's.
                if (context.Connection.GetAllEntriesFromHash(mark) != null)
                {
                    // A canceled creation makes Enqueue return null.
                    context.Canceled = true;
                    return;
                }
                using var transaction = context.Connection.CreateWriteTransaction();
                transaction.SetRangeInHash(mark, new[] { new KeyValuePair<string, string>("Queued", "true") });
                transaction.Commit();
            }
            // Kept with the job, since a running job may change its arguments.
            context.SetJobParameter(MarkParameter, mark);
        }

        public void OnCreated(CreatedContext context)
        {
        }

        public void OnPerforming(PerformingContext context)
        {
            var mark = context.GetJobParameter<string>(MarkParameter);
            using (context.Connection.AcquireDistributedLock(mark, LockTimeout))
            {
                using var transaction = context.Connection.CreateWriteTransaction();
                transaction.RemoveHash(mark);
                transaction.Commit();
            }
        }

        public void OnPerformed(PerformedContext context)
        {
        }
    }
}
