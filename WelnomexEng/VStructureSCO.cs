namespace WelnomexEng
{
    /// <summary>
    /// Where a unit's data lives: the learner, the course, the unit and the attempt. VUserCourse
    /// sets it on every unit after a load; serializers skip it.
    /// </summary>
    public struct VStructureSCO
    {
        public string user;
        public string IDNumber;
        public long sco;
        public long attempt;
    }

    /// <summary>
    /// Kind of a unit, as VMoodleSco.vmGetTypeActivity reads it from the unit's type code.
    /// </summary>
    public enum TypeActivity
    {
        none,
        CheckMicrophone,
        Next,
        SRS,
        SAS,
        Finish,
        Video,
        EULA,
        Logon,
        Profile,
        FreeTopicQ,
        LRA,
        LAA,
        Instruction,
        FlashCardR,
        FlashCardA,
        ObjectMatchR,
        ObjectMatchA,
        Default,
        Completed,
        DGR
    }

    /// <summary>
    /// Group a unit kind counts in for course-level scoring.
    /// </summary>
    public enum TypeActiviyGroup
    {
        Reading,
        Quiz,
        Other
    }
}
