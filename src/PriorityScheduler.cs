using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RoboCritters
{
    /// <summary>
    /// Runs queued tasks on its own background threads at a given thread priority, so long jobs
    /// (landscape despeckling) do not compete with the game loop.
    /// </summary>
    public class PriorityScheduler : TaskScheduler
    {
        public static readonly PriorityScheduler Lowest = new PriorityScheduler(ThreadPriority.Lowest);

        private readonly BlockingCollection<Task> tasks = new BlockingCollection<Task>();

        private PriorityScheduler(ThreadPriority priority)
        {
            for (int i = 0; i < Environment.ProcessorCount; i++)
            {
                new Thread(() =>
                {
                    foreach (Task task in tasks.GetConsumingEnumerable())
                    {
                        TryExecuteTask(task);
                    }
                }) { IsBackground = true, Priority = priority, Name = "PriorityScheduler " + priority }.Start();
            }
        }

        protected override void QueueTask(Task task)
        {
            tasks.Add(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return tasks.ToArray();
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return false;
        }
    }
}
