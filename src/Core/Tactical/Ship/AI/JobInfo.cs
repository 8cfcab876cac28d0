/*
 * Holds one fixed description per Job, built once on first lookup and shared by every caller
 * afterwards. Get fills the dictionary through Populate the first time it finds it unset. Populate
 * hands each entry to AddToList, which keys the entry by its own job field. Each JobInfoItem
 * records what kind of target a job takes, flags for multiple ship targets, part-target
 * generation, multiple assignments per goal, solo use and secondary targets, and which
 * GoalSelectionType applies. JobQueueItem reads its entry once, in its constructor.
 */
using System.Collections.Generic;

namespace JALNERO.Core.Tactical.Ship.AI
{
    public static class JobInfo
    {
        /// <summary>
        /// Null until the first Get; after that it holds 18 entries, one for each Job listed in
        /// Populate.
        /// </summary>
        private static Dictionary<Job, JobInfoItem> infoList;
        /// <summary>
        /// Returns the shared entry, not a copy, so writing to its fields changes it for every
        /// JobQueueItem holding the same job. A Job with no entry in Populate makes the dictionary
        /// indexer throw KeyNotFoundException.
        /// </summary>
        public static JobInfoItem Get(Job job)
        {
            // Lazy fill: this null test is the only guard, so the table is built on whichever call
            // comes first.
            if (infoList == null)
            {
                Populate();
            }

            return infoList[job];
        }

        /// <summary>
        /// Creates a new dictionary and adds every entry. AddToList throws ArgumentException if two
        /// entries share a job, so each Job may appear only once below.
        /// </summary>
        private static void Populate()
        {
            infoList = new Dictionary<Job, JobInfoItem>();

            // Attack and AttackPart, together with Guard, are the only entries with
            // multipleShipTargets set.
            AddToList(new JobInfoItem() { job = Job.Attack,
                targetType = JobInfoItem.TargetType.Ship,
                generatePartTargets = false,
                multipleShipTargets = true,
                multipleAssignmentsPerGoal = true,
                soloJob = false,
                goalSelectionType = JobInfoItem.GoalSelectionType.Closest,
                targetsAreSecondary = false
            }) ;
            AddToList(new JobInfoItem() { job = Job.AttackPart,
                targetType = JobInfoItem.TargetType.Part,
                generatePartTargets = false,
                multipleShipTargets = true,
                multipleAssignmentsPerGoal = true,
                soloJob = false,
                goalSelectionType = JobInfoItem.GoalSelectionType.Closest,
                targetsAreSecondary = false
            }) ;
            // Capture, Dock and Mine are the three solo jobs. Together with ResourceDropoff, they
            // are the four that set generatePartTargets.
            AddToList(new JobInfoItem() { job = Job.Capture,
                targetType = JobInfoItem.TargetType.Part,
                generatePartTargets = true,
                multipleShipTargets = false,
                multipleAssignmentsPerGoal = false,
                soloJob = true,
                goalSelectionType = JobInfoItem.GoalSelectionType.ShortestQueue,
                targetsAreSecondary = false
            }) ;
            // Dock differs from the other solo part jobs: it allows multiple assignments per goal,
            // and it uses RoundRobin rather than ShortestQueue.
            AddToList(new JobInfoItem() { job = Job.Dock,
                targetType = JobInfoItem.TargetType.Part,
                generatePartTargets = true,
                multipleShipTargets = false,
                multipleAssignmentsPerGoal = true,
                soloJob = true,
                goalSelectionType = JobInfoItem.GoalSelectionType.RoundRobin,
                targetsAreSecondary = false
            }) ;
            // The Formation and FormationShape target types are each used by one job only:
            // JoinFormation here and FormationShapeSet below.
            AddToList(new JobInfoItem() { job = Job.JoinFormation,
                targetType = JobInfoItem.TargetType.Formation,
                generatePartTargets = false,
                multipleShipTargets = false,
                multipleAssignmentsPerGoal = false,
                soloJob = false,
                goalSelectionType = JobInfoItem.GoalSelectionType.Random,
                targetsAreSecondary = false
            }) ;
            AddToList(new JobInfoItem() { job = Job.FormationShapeSet,
                targetType = JobInfoItem.TargetType.FormationShape,
                generatePartTargets = false,
                multipleShipTargets = false,
                multipleAssignmentsPerGoal = false,
                soloJob = false,
                goalSelectionType = JobInfoItem.GoalSelectionType.Random,
                targetsAreSecondary = false
            }) ;
            AddToList(new JobInfoItem() { job = Job.Guard,
                targetType = JobInfoItem.TargetType.Ship,
                generatePartTargets = false,
                multipleShipTargets = true,
                multipleAssignmentsPerGoal = true,
                soloJob = false,
                goalSelectionType = JobInfoItem.GoalSelectionType.RoundRobin,
                targetsAreSecondary = false,
            }) ;
            // Intercept takes a Point target like the two move jobs. Unlike them, it keeps
            // targetsAreSecondary false and does not allow multiple assignments per goal.
            AddToList(new JobInfoItem() { job = Job.Intercept,
                targetType = JobInfoItem.TargetType.Point,
                generatePartTargets = false,
                multipleShipTargets = false,
                multipleAssignmentsPerGoal = false,
                soloJob = false,
                goalSelectionType = JobInfoItem.GoalSelectionType.Random,
                targetsAreSecondary = false
            }) ;
            AddToList(new JobInfoItem() { job = Job.Jump,
                targetType= JobInfoItem.TargetType.Ship,
                generatePartTargets = false,
                multipleShipTargets = false,
                multipleAssignmentsPerGoal = true,
                soloJob = false,
                goalSelectionType = JobInfoItem.GoalSelectionType.Random,
                targetsAreSecondary = false
            }) ;
            // Launch and None are the two jobs with TargetType.None; of the two, only Launch
            // allows multiple assignments per goal.
            AddToList(new JobInfoItem() { job = Job.Launch,
                targetType = JobInfoItem.TargetType.None,
                generatePartTargets = false,
                multipleShipTargets = false,
                multipleAssignmentsPerGoal = true,
                soloJob = false,
                goalSelectionType = JobInfoItem.GoalSelectionType.Random,
                targetsAreSecondary = false
            }) ;
            AddToList(new JobInfoItem() { job = Job.Mine,
                targetType = JobInfoItem.TargetType.Part,
                generatePartTargets = true,
                multipleShipTargets = false,
                multipleAssignmentsPerGoal = false,
                soloJob = true,
                goalSelectionType = JobInfoItem.GoalSelectionType.ShortestQueue,
                targetsAreSecondary = false
            }) ;
            // MoveToPosition and MoveToPositionBackwards are the only entries with
            // targetsAreSecondary set, and they differ in nothing else here.
            AddToList(new JobInfoItem() { job = Job.MoveToPosition,
                targetType = JobInfoItem.TargetType.Point,
                generatePartTargets = false,
                multipleShipTargets = false,
                multipleAssignmentsPerGoal = true,
                soloJob = false,
                goalSelectionType = JobInfoItem.GoalSelectionType.Random,
                targetsAreSecondary = true
            }) ;
            AddToList(new JobInfoItem() { job = Job.MoveToPositionBackwards,
                targetType = JobInfoItem.TargetType.Point,
                generatePartTargets = false,
                multipleShipTargets = false,
                multipleAssignmentsPerGoal = true,
                soloJob = false,
                goalSelectionType = JobInfoItem.GoalSelectionType.Random,
                targetsAreSecondary = true
            }) ;
            // None is still a real entry, so Get(Job.None) succeeds; all of its flags are false.
            AddToList(new JobInfoItem() { job = Job.None,
                targetType = JobInfoItem.TargetType.None,
                generatePartTargets = false,
                multipleShipTargets = false,
                multipleAssignmentsPerGoal = false,
                soloJob = false,
                goalSelectionType = JobInfoItem.GoalSelectionType.Random,
                targetsAreSecondary = false
            }) ;
            AddToList(new JobInfoItem() { job = Job.RepairHull,
                targetType = JobInfoItem.TargetType.Ship,
                generatePartTargets = false,
                multipleShipTargets = false,
                multipleAssignmentsPerGoal = true,
                soloJob = false,
                goalSelectionType = JobInfoItem.GoalSelectionType.Random,
                targetsAreSecondary = false
            }) ;
            AddToList(new JobInfoItem() { job = Job.RepairPart,
                targetType = JobInfoItem.TargetType.Part,
                generatePartTargets = false,
                multipleShipTargets = false,
                multipleAssignmentsPerGoal = true,
                soloJob = false,
                goalSelectionType = JobInfoItem.GoalSelectionType.Random,
                targetsAreSecondary = false
            }) ;
            // ResourceDropoff generates part targets and uses ShortestQueue like Mine, but it is
            // not solo.
            AddToList(new JobInfoItem() { job = Job.ResourceDropoff,
                targetType = JobInfoItem.TargetType.Part,
                generatePartTargets = true,
                multipleShipTargets = false,
                multipleAssignmentsPerGoal = false,
                soloJob = false,
                goalSelectionType = JobInfoItem.GoalSelectionType.ShortestQueue,
                targetsAreSecondary = false
            }) ;
            // generatePartTargets is not set here, so it takes the bool default of false.
            AddToList(new JobInfoItem() { job = Job.UnDockSurface,
                targetType = JobInfoItem.TargetType.Part,
                multipleShipTargets = false,
                multipleAssignmentsPerGoal = false,
                soloJob = false,
                goalSelectionType = JobInfoItem.GoalSelectionType.Random,
                targetsAreSecondary = false
            }) ;
        }

        /// <summary>
        /// Keys by the item's job field, so that field must be set in each initialiser.
        /// Dictionary.Add rejects a second entry for the same job.
        /// </summary>
        private static void AddToList(JobInfoItem jii)
        {
            infoList.Add(jii.job, jii);
        }

        /// <summary>
        /// Plain data record with public fields; the table never changes an item after adding it.
        /// </summary>
        public class JobInfoItem
        {
            public Job job;
            public TargetType targetType;
            public bool multipleShipTargets;
            public bool multipleAssignmentsPerGoal;
            public bool generatePartTargets;
            public bool soloJob;
            public bool targetsAreSecondary;
            public GoalSelectionType goalSelectionType;

            /// <summary>
            /// In the table, RoundRobin is used by Dock and Guard, Closest by Attack and
            /// AttackPart, and ShortestQueue by Capture, Mine and ResourceDropoff. Every other job
            /// uses Random.
            /// </summary>
            public enum GoalSelectionType
            {
                Random,
                RoundRobin,
                Closest,
                ShortestQueue
            }

            /// <summary>
            /// Ship is used by Attack, Guard, Jump and RepairHull. Part is used by AttackPart,
            /// Capture, Dock, Mine, RepairPart, ResourceDropoff and UnDockSurface. Point is used by
            /// Intercept and the two move jobs.
            /// </summary>
            public enum TargetType
            {
                Ship,
                Part,
                Point,
                Formation,
                FormationShape,
                None
            }


        }
    }
}
