/*
 * Gathers, for one postcoordination stem, a count, a set of strings and a chapter concept, with
 * the stem itself taken from the primary constructor.
 */
using OCT.Base;
using OCT.PostCoordination;

namespace DorisLocalDb;

public class StemInfo(PostcoordinationCodeSet stem)
{
    public int Count { get; set; } = 0;
    public HashSet<string> PCS { get; set; } = new HashSet<string>();
    public IConcept Chapter { get; set; } = null;
    public PostcoordinationCodeSet Stem { get; set; } = stem;
}
