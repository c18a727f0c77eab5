using System.Collections.Generic;
using System.Linq;
using CoreGTrans;
using ConversionInformation = GTransCLR.ConversionInformation;
using GTransCLR;

namespace GTransGUI.DomainModel
{
    /// <summary>
    /// Chains: paths between coordinate systems (matched by name) over the stored conversions,
    /// each used forwards or, where it has an inverse, backwards; and complete chains, a
    /// conversion with stored height conversions inserted at its start or end.
    /// </summary>
    public partial class DatabaseServices
    {
        /// <summary>
        /// Chains longer than the shortest by more than this are not offered.
        /// </summary>
        private const int ExtraChainSteps = 1;

        /// <summary>
        /// A stored conversion used in one direction.
        /// </summary>
        private class ChainStep
        {
            private CoordinateConversion _conversion;
            private bool _inverse;

            public ChainStep(CoordinateConversion conversion, bool inverse)
            {
                _conversion = conversion;
                _inverse = inverse;
            }

            public CoordinateConversion Conversion
            {
                get { return _conversion; }
            }

            public bool Inverse
            {
                get { return _inverse; }
            }

            public CoordinateSystem FromSystem
            {
                get { return _inverse ? _conversion.ToCoordinateSystem : _conversion.FromCoordinateSystem; }
            }

            public CoordinateSystem ToSystem
            {
                get { return _inverse ? _conversion.FromCoordinateSystem : _conversion.ToCoordinateSystem; }
            }

            public string Name
            {
                get { return _inverse ? _conversion.Name + " (inverse)" : _conversion.Name; }
            }
        }

        /// <summary>
        /// The first of FindCoordinateConversionChains, or null.
        /// </summary>
        public CoordinateConversionChain FindCoordinateConversionChain(CoordinateSystem fromSystem, CoordinateSystem toSystem)
        {
            return FindCoordinateConversionChains(fromSystem, toSystem).FirstOrDefault();
        }

        public CoordinateConversionChain FindCoordinateConversionChain(string fromSystemName, string toSystemName)
        {
            return FindCoordinateConversionChains(fromSystemName, toSystemName).FirstOrDefault();
        }

        public List<CoordinateConversionChain> FindCoordinateConversionChains(CoordinateSystem fromSystem, CoordinateSystem toSystem)
        {
            return FindCoordinateConversionChains(fromSystem?.Name, toSystem?.Name);
        }

        /// <summary>
        /// The chains from one system to the other over the stored conversions (height conversions
        /// aside): the shortest first, direct conversions before chains, forward steps before
        /// inverse ones. Between one system and itself, a chain without steps.
        /// </summary>
        public List<CoordinateConversionChain> FindCoordinateConversionChains(string fromSystemName, string toSystemName)
        {
            List<CoordinateConversionChain> chains = new List<CoordinateConversionChain>();
            List<ChainStep> steps = ConversionSteps(false);
            if (fromSystemName == null || toSystemName == null || steps == null)
            {
                return chains;
            }
            if (fromSystemName == toSystemName)
            {
                CoordinateSystem system = steps.Select(step => step.FromSystem).FirstOrDefault(candidate => candidate.Name == fromSystemName);
                if (system != null)
                {
                    chains.Add(MakeChain(new List<ChainStep>(), system, system));
                }
                return chains;
            }
            return Paths(steps, fromSystemName, toSystemName, system => system.Name).OrderBy(path => path.Count).ThenBy(path => path.Count(step => step.Inverse))
                .ThenBy(path => string.Join(" + ", path.Select(step => step.Name)), System.StringComparer.Ordinal)
                .Select(path => MakeChain(path, path[0].FromSystem, path[path.Count - 1].ToSystem)).ToList();
        }

        /// <summary>
        /// One conversion from the chain: a stored conversion (or its inverse) for a chain of one
        /// step, else a new conversion running the steps as nested conversions; for a complete
        /// chain, its original conversion with the height conversions inserted at their positions.
        /// Null, with information.Error set, when a step cannot be loaded (see
        /// GetCoordinateConversion).
        /// </summary>
        public CoordinateConversion GetConversionFromChain(ConversionInformation information, CoordinateConversionChain chain)
        {
            if (chain.OriginalConversion != null)
            {
                return GetConversionFromCompleteChain(information, chain);
            }
            List<CoordinateConversion> parts = new List<CoordinateConversion>();
            string systemName = chain.FromCoordinateSystem.Name;
            foreach (CoordinateOperatorMetaData step in chain.CoordinateConversions ?? new CoordinateOperatorMetaData[0])
            {
                CoordinateConversion part = GetCoordinateConversion(information, step.OriginalName);
                if (part == null)
                {
                    return null;
                }
                if (part.FromCoordinateSystem.Name != systemName)
                {
                    part = part.ToCoordinateSystem.Name == systemName ? part.CreateInverse() : null;
                    if (part == null)
                    {
                        information.Error = new GTransError(ConversionMissingError, step.OriginalName + " cannot be used from " + systemName);
                        return null;
                    }
                    part.Name = step.Name;
                }
                systemName = part.ToCoordinateSystem.Name;
                parts.Add(part);
            }
            if (parts.Count == 1)
            {
                return parts[0];
            }
            CoordinateConversion conversion = new CoordinateConversion(chain.Name, chain.Description)
            {
                FromCoordinateSystem = chain.FromCoordinateSystem.DeepCopy(false),
                ToCoordinateSystem = chain.ToCoordinateSystem.DeepCopy(false)
            };
            foreach (CoordinateConversion part in parts)
            {
                conversion.CoordinateOperators.Add(part);
            }
            return conversion;
        }

        /// <summary>
        /// The first of FindCompleteChains, or null.
        /// </summary>
        public CoordinateConversionChain FindCompleteChain(CoordinateConversion conversion, string fromHeightName, string toHeightName)
        {
            return FindCompleteChains(conversion, fromHeightName, toHeightName).FirstOrDefault();
        }

        /// <summary>
        /// The conversion with stored height conversions (or their inverses) added: steps from the
        /// height fromHeightName to the from-system's height, inserted at the first position where
        /// the coordinates are in the coordinate system the steps are defined on, and steps from the
        /// to-system's height to toHeightName, inserted at the last such position. Where neither
        /// system has a height, one path of steps from fromHeightName to toHeightName is divided
        /// between the two places. An empty or unchanged height name needs no height conversion.
        /// The fewest inserted steps first; empty when nothing is to be added or no steps fit.
        /// </summary>
        public CoordinateConversionChain[] FindCompleteChains(CoordinateConversion conversion, string fromHeightName, string toHeightName)
        {
            List<ChainStep> heightSteps = ConversionSteps(true);
            CoordinateSystem from = conversion?.FromCoordinateSystem;
            CoordinateSystem to = conversion?.ToCoordinateSystem;
            bool needsFront = !string.IsNullOrEmpty(fromHeightName) && fromHeightName != from?.HeightFullName;
            bool needsBack = !string.IsNullOrEmpty(toHeightName) && toHeightName != to?.HeightFullName;
            if (heightSteps == null || from == null || to == null || (!needsFront && !needsBack))
            {
                return new CoordinateConversionChain[0];
            }
            List<CoordinateState> states = RunningStates(conversion);
            CoordinateSystem[] systems = RunningSystems(conversion, states.Count);
            List<KeyValuePair<List<ChainStep>, List<ChainStep>>> frontsAndBacks = new List<KeyValuePair<List<ChainStep>, List<ChainStep>>>();
            if (from.HeightFullName == "" && to.HeightFullName == "" && needsFront && needsBack)
            {
                // The conversion keeps the height: each path from the one height to the other is
                // divided at every step between the front and the back.
                foreach (List<ChainStep> path in HeightPaths(heightSteps, fromHeightName, toHeightName))
                {
                    frontsAndBacks.AddRange(Enumerable.Range(0, path.Count + 1)
                        .Select(count => new KeyValuePair<List<ChainStep>, List<ChainStep>>(path.Take(count).ToList(), path.Skip(count).ToList())));
                }
            }
            else
            {
                string middleFrom = from.HeightFullName != "" ? from.HeightFullName : to.HeightFullName;
                string middleTo = to.HeightFullName != "" ? to.HeightFullName : from.HeightFullName;
                List<List<ChainStep>> fronts = needsFront ? HeightPaths(heightSteps, fromHeightName, middleFrom) : new List<List<ChainStep>> { new List<ChainStep>() };
                List<List<ChainStep>> backs = needsBack ? HeightPaths(heightSteps, middleTo, toHeightName) : new List<List<ChainStep>> { new List<ChainStep>() };
                frontsAndBacks.AddRange(fronts.SelectMany(front => backs.Select(back => new KeyValuePair<List<ChainStep>, List<ChainStep>>(front, back))));
            }
            List<CoordinateConversionChain> chains = new List<CoordinateConversionChain>();
            HashSet<string> inserted = new HashSet<string>();
            foreach (KeyValuePair<List<ChainStep>, List<ChainStep>> pair in frontsAndBacks)
            {
                List<ChainStep> front = pair.Key;
                List<ChainStep> back = pair.Value;
                int frontPosition = front.Count == 0 ? 0 : Enumerable.Range(0, states.Count)
                    .Where(position => FitsAt(front, front[front.Count - 1].ToSystem, systems[position], states[position])).DefaultIfEmpty(-1).First();
                int backPosition = back.Count == 0 ? states.Count - 1 : Enumerable.Range(0, states.Count).Reverse()
                    .Where(position => FitsAt(back, back[0].FromSystem, systems[position], states[position])).DefaultIfEmpty(-1).First();
                // Steps inserted at one position run in one order whichever part holds them.
                if (frontPosition < 0 || backPosition < frontPosition || !inserted.Add(string.Join(" + ", front.Select(step => frontPosition + " " + step.Name)
                    .Concat(back.Select(step => backPosition + " " + step.Name)))))
                {
                    continue;
                }
                CoordinateSystem chainFrom = from.DeepCopy(false);
                CoordinateSystem chainTo = to.DeepCopy(false);
                CoordinateSystem fromHeight = front.FirstOrDefault()?.FromSystem ?? (from.CoordinateState.HeightType == CoordinateState.HeightTypeEnum.UndefinedHeight ? back.FirstOrDefault()?.FromSystem : null);
                CoordinateSystem toHeight = back.LastOrDefault()?.ToSystem ?? (to.CoordinateState.HeightType == CoordinateState.HeightTypeEnum.UndefinedHeight ? front.LastOrDefault()?.ToSystem : null);
                if (fromHeight != null)
                {
                    chainFrom.SetHeightPart(fromHeight.DeepCopy(false));
                }
                if (toHeight != null)
                {
                    chainTo.SetHeightPart(toHeight.DeepCopy(false));
                }
                CoordinateConversionChain chain = new CoordinateConversionChain(conversion.Name + " (" + chainFrom.HeightFullName + " -> " + chainTo.HeightFullName + ")",
                    conversion.Description, "", false, null, new Uuid())
                {
                    FromCoordinateSystem = chainFrom,
                    ToCoordinateSystem = chainTo,
                    OriginalConversion = conversion,
                    InsertedFrontHeightConversion = front.Count == 0 ? null : MakeChain(front, front[0].FromSystem, front[front.Count - 1].ToSystem),
                    InsertedFrontHeightConversionPosition = frontPosition,
                    InsertedBackHeightConversion = back.Count == 0 ? null : MakeChain(back, back[0].FromSystem, back[back.Count - 1].ToSystem),
                    InsertedBackHeightConversionPosition = backPosition,
                    Weight = front.Count + back.Count
                };
                chains.Add(chain);
            }
            return chains.OrderBy(chain => chain.Weight).ToArray();
        }

        /// <summary>
        /// The Paths of height steps from the height fromName to toName. An empty name is any
        /// height: to any height, the single steps from fromName; from any height, the paths from
        /// every other height, at most ExtraChainSteps longer than the shortest of them.
        /// </summary>
        private static List<List<ChainStep>> HeightPaths(List<ChainStep> heightSteps, string fromName, string toName)
        {
            System.Func<CoordinateSystem, string> height = system => system.HeightFullName;
            if (toName == "")
            {
                return heightSteps.Where(step => height(step.FromSystem) == fromName).Select(step => new List<ChainStep> { step }).ToList();
            }
            List<List<ChainStep>> paths = (fromName == "" ? heightSteps.Select(step => height(step.FromSystem)).Where(name => name != toName).Distinct() : new[] { fromName })
                .SelectMany(start => Paths(heightSteps, start, toName, height)).ToList();
            int shortest = paths.Count == 0 ? 0 : paths.Min(path => path.Count);
            return paths.Where(path => path.Count <= shortest + ExtraChainSteps).OrderBy(path => path.Count).ToList();
        }

        /// <summary>
        /// The stored conversions that are (or are not) height conversions, each forwards and,
        /// when it has an inverse, backwards; null without a database.
        /// </summary>
        private List<ChainStep> ConversionSteps(bool heightConversions)
        {
            List<CoordinateConversion> conversions = Load<CoordinateConversion>("conversion");
            if (conversions == null)
            {
                return null;
            }
            List<ChainStep> steps = new List<ChainStep>();
            foreach (CoordinateConversion conversion in conversions.Where(conversion => conversion.IsHeightConversion == heightConversions
                && conversion.FromCoordinateSystem != null && conversion.ToCoordinateSystem != null))
            {
                steps.Add(new ChainStep(conversion, false));
                if (conversion.HasInverse)
                {
                    steps.Add(new ChainStep(conversion, true));
                }
            }
            return steps;
        }

        /// <summary>
        /// The paths of steps from the system (as named by name) fromName to toName, visiting no
        /// system twice, at most ExtraChainSteps longer than the shortest; one path without steps
        /// when the names are equal.
        /// </summary>
        private static List<List<ChainStep>> Paths(List<ChainStep> steps, string fromName, string toName, System.Func<CoordinateSystem, string> name)
        {
            List<List<ChainStep>> paths = new List<List<ChainStep>>();
            Dictionary<string, int> stepsToGoal = new Dictionary<string, int> { { toName, 0 } };
            Queue<string> queue = new Queue<string>();
            queue.Enqueue(toName);
            while (queue.Count > 0)
            {
                string reached = queue.Dequeue();
                foreach (ChainStep step in steps.Where(step => name(step.ToSystem) == reached && !stepsToGoal.ContainsKey(name(step.FromSystem))))
                {
                    stepsToGoal[name(step.FromSystem)] = stepsToGoal[reached] + 1;
                    queue.Enqueue(name(step.FromSystem));
                }
            }
            if (stepsToGoal.TryGetValue(fromName, out int shortest))
            {
                AddPaths(new List<ChainStep>(), fromName, toName, shortest + ExtraChainSteps, stepsToGoal, steps, name, paths);
            }
            return paths;
        }

        /// <summary>
        /// Adds every path from systemName to goal of at most maxSteps steps, visiting no system
        /// twice; stepsToGoal holds the fewest steps from each system to the goal.
        /// </summary>
        private static void AddPaths(List<ChainStep> path, string systemName, string goal, int maxSteps, Dictionary<string, int> stepsToGoal,
            List<ChainStep> steps, System.Func<CoordinateSystem, string> name, List<List<ChainStep>> paths)
        {
            if (systemName == goal)
            {
                paths.Add(new List<ChainStep>(path));
                return;
            }
            foreach (ChainStep step in steps.Where(step => name(step.FromSystem) == systemName))
            {
                string next = name(step.ToSystem);
                if (stepsToGoal.TryGetValue(next, out int remaining) && path.Count + 1 + remaining <= maxSteps
                    && next != systemName && !path.Any(visited => name(visited.FromSystem) == next))
                {
                    path.Add(step);
                    AddPaths(path, next, goal, maxSteps, stepsToGoal, steps, name, paths);
                    path.RemoveAt(path.Count - 1);
                }
            }
        }

        private static CoordinateConversionChain MakeChain(List<ChainStep> path, CoordinateSystem from, CoordinateSystem to)
        {
            return new CoordinateConversionChain(path.Count == 0 ? from.Name : string.Join(" + ", path.Select(step => step.Name)),
                from.Name + " -> " + to.Name, "", false, null, new Uuid())
            {
                FromCoordinateSystem = from,
                ToCoordinateSystem = to,
                CoordinateConversions = path.Select(step => new CoordinateOperatorMetaData(step.Name, step.FromSystem.Name + " -> " + step.ToSystem.Name,
                    step.Conversion.Checksum, false, step.Conversion.Epsg, step.Conversion.UUID)
                {
                    ClassName = "CoordinateConversion",
                    OriginalName = step.Conversion.Name
                }).ToArray(),
                Weight = path.Count
            };
        }

        private CoordinateConversion GetConversionFromCompleteChain(ConversionInformation information, CoordinateConversionChain chain)
        {
            CoordinateConversion front = null;
            CoordinateConversion back = null;
            if ((chain.InsertedFrontHeightConversion != null && (front = GetConversionFromChain(information, chain.InsertedFrontHeightConversion)) == null)
                || (chain.InsertedBackHeightConversion != null && (back = GetConversionFromChain(information, chain.InsertedBackHeightConversion)) == null))
            {
                return null;
            }
            CoordinateConversion conversion = chain.OriginalConversion.DeepCopy(false);
            conversion.Name = chain.Name;
            conversion.UUID = new Uuid();
            conversion.FromCoordinateSystem = chain.FromCoordinateSystem.DeepCopy(false);
            conversion.ToCoordinateSystem = chain.ToCoordinateSystem.DeepCopy(false);
            if (back != null)
            {
                conversion.CoordinateOperators.Insert(System.Math.Min(chain.InsertedBackHeightConversionPosition, conversion.CoordinateOperators.Count), back);
            }
            if (front != null)
            {
                conversion.CoordinateOperators.Insert(System.Math.Min(chain.InsertedFrontHeightConversionPosition, conversion.CoordinateOperators.Count), front);
            }
            return conversion;
        }

        /// <summary>
        /// The running state before each operator and after the last, as far as the engine gets.
        /// </summary>
        private static List<CoordinateState> RunningStates(CoordinateConversion conversion)
        {
            ConversionInformation information = ConversionInformation.MakeConversionInformation();
            CoordinateState state = EngineStates.ForEngine(conversion.FromCoordinateSystem.CoordinateState);
            List<CoordinateState> states = new List<CoordinateState> { EngineStates.Copy(state) };
            foreach (CoordinateOperator coordinateOperator in conversion.CoordinateOperators)
            {
                CoordinateOperatorEngine engine = CoordinateOperatorEngineFactory.Create(information, coordinateOperator);
                if (engine == null || !engine.UpdateCoordinateState(information, state))
                {
                    break;
                }
                states.Add(EngineStates.Copy(state));
            }
            return states;
        }

        /// <summary>
        /// The coordinate system before each operator and after the last, where it is known: the
        /// conversion's own systems at its ends and a nested conversion's around it; else null.
        /// </summary>
        private static CoordinateSystem[] RunningSystems(CoordinateConversion conversion, int count)
        {
            CoordinateSystem[] systems = new CoordinateSystem[count];
            for (int index = 0; index < count - 1; index++)
            {
                CoordinateConversion nested = conversion.CoordinateOperators[index] as CoordinateConversion;
                systems[index] = systems[index] ?? nested?.FromCoordinateSystem;
                systems[index + 1] = nested?.ToCoordinateSystem;
            }
            systems[0] = conversion.FromCoordinateSystem;
            if (count == conversion.CoordinateOperators.Count + 1)
            {
                systems[count - 1] = conversion.ToCoordinateSystem;
            }
            return systems;
        }

        /// <summary>
        /// True when the height steps are defined on the known coordinate system at a position and
        /// the running state there fits the system that the steps meet.
        /// </summary>
        private static bool FitsAt(List<ChainStep> steps, CoordinateSystem meets, CoordinateSystem system, CoordinateState state)
        {
            return system != null && Fits(meets, state) && steps.All(step => step.FromSystem.CoordinateFullName == system.CoordinateFullName);
        }

        /// <summary>
        /// True when the running state has the system's coordinate type and its height type (or
        /// none).
        /// </summary>
        private static bool Fits(CoordinateSystem system, CoordinateState state)
        {
            return EngineStates.CoordinatePartMatches(system.CoordinateState, state)
                && (state.HeightType == system.CoordinateState.HeightType || state.HeightType == CoordinateState.HeightTypeEnum.UndefinedHeight);
        }
    }
}
