// Stand-in for the game's API: logging, random numbers, collection and text helpers,
// translation, messages, letters and the game's clock and records.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    public static class Log
    {
        public static void Message(string text) => Console.WriteLine(text);

        public static void Error(string text) => Console.Error.WriteLine(text);
    }

    /// <summary>
    /// The game's random numbers; the host sets the seed so that a run can be repeated.
    /// </summary>
    public static class Rand
    {
        private static Random random = new Random();

        public static int Seed
        {
            set => random = new Random(value);
        }

        public static float Value => (float)random.NextDouble();

        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);

        public static float Range(float min, float max) => min + (max - min) * Value;

        public static int RangeInclusive(int min, int max) => Range(min, max + 1);
    }

    public static class GenCollection
    {
        public static T RandomElement<T>(this IEnumerable<T> source)
        {
            var list = source as IList<T> ?? source.ToList();
            return list.Count == 0 ? default : list[Rand.Range(0, list.Count)];
        }

        public static T RandomElementByWeight<T>(this IEnumerable<T> source, Func<T, float> weightSelector)
        {
            var list = source.ToList();
            var roll = Rand.Value * list.Sum(weightSelector);
            foreach (var item in list)
            {
                roll -= weightSelector(item);
                if (roll <= 0f) return item;
            }
            return list.LastOrDefault();
        }

        public static T MaxBy<T, TValue>(this IEnumerable<T> source, Func<T, TValue> selector) =>
            source.OrderByDescending(selector).First();

        public static IEnumerable<T> YieldSingle<T>(this T item)
        {
            yield return item;
        }
    }

    public static class GenText
    {
        public static string CapitalizeFirst(this string text) =>
            string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);
    }

    public struct Pair<T1, T2>
    {
        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; }

        public T2 Second { get; }
    }

    /// <summary>
    /// Translated text; it turns into and from a plain string.
    /// </summary>
    public struct TaggedString
    {
        private readonly string text;

        public TaggedString(string text)
        {
            this.text = text;
        }

        public static implicit operator string(TaggedString taggedString) => taggedString.text;

        public static implicit operator TaggedString(string text) => new TaggedString(text);

        public override string ToString() => text;
    }

    /// <summary>
    /// Looks keys up in the Keyed strings the host loaded; a missing key stands for itself.
    /// </summary>
    public static class Translator
    {
        public static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

        public static TaggedString Translate(this string key, params object[] args) =>
            keyed.TryGetValue(key, out var text) ? string.Format(text, args) : key;
    }

    /// <summary>
    /// The current game: its clock, records, storyteller and letters. The host starts a new one.
    /// </summary>
    public static class Find
    {
        public static TickManager TickManager;
        public static StoryWatcher StoryWatcher;
        public static Storyteller Storyteller;
        public static LetterStack LetterStack;

        public static void NewGame(int seed)
        {
            Rand.Seed = seed;
            TickManager = new TickManager();
            StoryWatcher = new StoryWatcher();
            Storyteller = new Storyteller();
            LetterStack = new LetterStack();
            Messages.received.Clear();
        }
    }

    public class TickManager
    {
        public int TicksGame;
        public TimeSlower slower = new TimeSlower();

        /// <summary>
        /// Moves the clock on one tick and runs the pawn's health tick.
        /// </summary>
        public void DoSingleTick(Pawn pawn)
        {
            TicksGame++;
            pawn.health.HealthTick();
        }
    }

    public class TimeSlower
    {
        public int forceNormalSpeedUntil;

        public void SignalForceNormalSpeedShort() => forceNormalSpeedUntil = Find.TickManager.TicksGame + 800;
    }

    public class LetterStack
    {
        public readonly List<Letter> letters = new List<Letter>();
    }

    public class Letter
    {
        public string label;
        public string text;
        public LetterDef def;
        public List<TargetInfo> lookTargets;
    }

    public static class Messages
    {
        public static readonly List<string> received = new List<string>();

        public static void Message(string text, TargetInfo lookTargets, MessageTypeDef def, bool historical = true) =>
            received.Add(text);

        public static void Message(string text, MessageTypeDef def, bool historical = true) => received.Add(text);
    }
}

namespace RimWorld
{
    public static class GenDate
    {
        public static int DaysPassed => Verse.Find.TickManager.TicksGame / 60000;
    }

    public class StoryWatcher
    {
        public StatsRecord statsRecord = new StatsRecord();
    }

    public class StatsRecord
    {
        public int numRaidsEnemy;
    }

    public class Storyteller
    {
        public StorytellerDef def = new StorytellerDef();
    }

    public enum OpportunityType
    {
        Critical
    }

    /// <summary>
    /// The tutor: the stand-in teaches nothing and no concept is ever complete.
    /// </summary>
    public static class LessonAutoActivator
    {
        public static void TeachOpportunity(ConceptDef conceptDef, OpportunityType opportunityType)
        {
        }
    }

    public static class PlayerKnowledgeDatabase
    {
        public static bool IsComplete(ConceptDef conceptDef) => false;
    }
}
