// Stand-in for the game's API: the map, its cells and what lands or is spawned on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using Verse.AI.Group;

namespace RimWorld.Planet
{
    /// <summary>
    /// Something an incident can happen to; in the stand-in only a map.
    /// </summary>
    public interface IIncidentTarget
    {
    }
}

namespace Verse
{
    public struct IntVec3
    {
        public static readonly IntVec3 Invalid = new IntVec3(-1000, -1000, -1000);

        public int x, y, z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public bool IsValid => y >= 0;

        public bool InBounds(Map map) => x >= 0 && z >= 0 && x < map.Size.x && z < map.Size.z;

        // The stand-in's maps have no walls, so every cell on the map can be stood on.
        public bool Standable(Map map) => InBounds(map);

        public bool CloseToEdge(Map map, int edgeDist) =>
            x < edgeDist || z < edgeDist || x >= map.Size.x - edgeDist || z >= map.Size.z - edgeDist;

        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct CellRect : IEnumerable<IntVec3>
    {
        public int minX, minZ, width, height;

        public static CellRect Empty => new CellRect();

        public static CellRect CenteredOn(IntVec3 center, int width, int height) => new CellRect
        {
            minX = center.x - width / 2, minZ = center.z - height / 2, width = width, height = height
        };

        public bool Contains(IntVec3 c) => c.x >= minX && c.z >= minZ && c.x < minX + width && c.z < minZ + height;

        public IEnumerator<IntVec3> GetEnumerator()
        {
            for (var z = minZ; z < minZ + height; z++)
                for (var x = minX; x < minX + width; x++)
                    yield return new IntVec3(x, 0, z);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct TargetInfo
    {
        private readonly IntVec3 cell;
        private readonly Map map;

        public TargetInfo(Thing thing)
        {
            Thing = thing;
            cell = IntVec3.Invalid;
            map = null;
        }

        public TargetInfo(IntVec3 cell, Map map, bool allowNullMap = false)
        {
            Thing = null;
            this.cell = cell;
            this.map = map;
        }

        public Thing Thing { get; }

        public IntVec3 Cell => Thing?.Position ?? cell;

        public Map Map => Thing?.Map ?? map;

        public static implicit operator TargetInfo(Thing thing) => new TargetInfo(thing);
    }

    /// <summary>
    /// A square map with what is spawned on it, the pods and skyfallers that came down on it and
    /// its lords.
    /// </summary>
    public class Map : IIncidentTarget
    {
        public readonly List<Thing> things = new List<Thing>();
        public readonly List<Skyfaller> pods = new List<Skyfaller>();
        public readonly List<Skyfaller> skyfallers = new List<Skyfaller>();
        public readonly List<Lord> lords = new List<Lord>();

        public Map(int size, BiomeDef biome)
        {
            Size = new IntVec3(size, 1, size);
            Biome = biome;
        }

        public IntVec3 Size { get; }

        public BiomeDef Biome { get; }
    }

    /// <summary>
    /// A drop pod or other skyfaller: where it came down, with what, and when it opens.
    /// </summary>
    public class Skyfaller : Thing
    {
        public readonly List<Thing> contents = new List<Thing>();
        public int openDelay;
    }

    public static class CellFinder
    {
        public static IntVec3 RandomClosewalkCellNear(IntVec3 root, Map map, int radius,
            Predicate<IntVec3> extraValidator = null)
        {
            var cells = CellRect.CenteredOn(root, radius * 2 + 1, radius * 2 + 1)
                .Where(c => c.Standable(map) && (extraValidator == null || extraValidator(c))).ToList();
            return cells.Count == 0 ? root : cells.RandomElement();
        }

        public static IntVec3 RandomEdgeCell(Map map)
        {
            var along = Rand.Range(0, map.Size.x);
            var far = map.Size.x - 1;
            switch (Rand.Range(0, 4))
            {
                case 0: return new IntVec3(along, 0, 0);
                case 1: return new IntVec3(along, 0, far);
                case 2: return new IntVec3(0, 0, along);
                default: return new IntVec3(far, 0, along);
            }
        }
    }

    public static class CellFinderLoose
    {
        /// <summary>
        /// Tries random cells within nearLocMaxDist of nearLoc that keep minDistToEdge from the
        /// edge and pass the validator; the stand-in has no roofs, items, buildings or colonists.
        /// </summary>
        public static bool TryFindSkyfallerCell(ThingDef skyfaller, Map map, out IntVec3 cell, int minDistToEdge,
            IntVec3 nearLoc, int nearLocMaxDist, bool allowRoofedCells, bool allowCellsWithItems,
            bool allowCellsWithBuildings, bool colonyReachable, bool avoidColonistsIfExplosive,
            bool alwaysAvoidColonists, Predicate<IntVec3> extraValidator)
        {
            for (var i = 0; i < 200; i++)
            {
                cell = new IntVec3(nearLoc.x + Rand.RangeInclusive(-nearLocMaxDist, nearLocMaxDist), 0,
                    nearLoc.z + Rand.RangeInclusive(-nearLocMaxDist, nearLocMaxDist));
                if (cell.InBounds(map) && !cell.CloseToEdge(map, minDistToEdge) &&
                    (extraValidator == null || extraValidator(cell)))
                    return true;
            }

            cell = IntVec3.Invalid;
            return false;
        }
    }

    public enum WipeMode
    {
        Vanish
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing thing, IntVec3 loc, Map map, WipeMode wipeMode = WipeMode.Vanish)
        {
            thing.Position = loc;
            thing.Map = map;
            map.things.Add(thing);
            return thing;
        }
    }

    public static class SkyfallerMaker
    {
        public static Skyfaller SpawnSkyfaller(ThingDef skyfaller, IEnumerable<Thing> things, IntVec3 pos, Map map)
        {
            var made = new Skyfaller { def = skyfaller, Position = pos, Map = map };
            made.contents.AddRange(things);
            map.skyfallers.Add(made);
            return made;
        }
    }
}

namespace RimWorld
{
    using Verse;

    public static class DropCellFinder
    {
        public static IntVec3 RandomDropSpot(Map map) =>
            new IntVec3(Rand.Range(10, map.Size.x - 10), 0, Rand.Range(10, map.Size.z - 10));
    }

    public static class DropPodUtility
    {
        /// <summary>
        /// Each thing comes down in its own pod near the centre; the stand-in's pods open at once,
        /// so the things are spawned where their pods land.
        /// </summary>
        public static void DropThingsNear(IntVec3 dropCenter, Map map, IEnumerable<Thing> things, int openDelay,
            bool canInstaDropDuringInit, bool leaveSlag, bool canRoofPunch)
        {
            foreach (var thing in things)
            {
                var pod = new Skyfaller { Position = CellFinder.RandomClosewalkCellNear(dropCenter, map, 2), Map = map, openDelay = openDelay };
                pod.contents.Add(thing);
                map.pods.Add(pod);
                GenSpawn.Spawn(thing, pod.Position, map);
            }
        }
    }

    public static class FireUtility
    {
        public static void TryAttachFire(Thing thing, float fireSize) => thing.burning = true;
    }
}
