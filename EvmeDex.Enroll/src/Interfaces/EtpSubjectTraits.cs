/*
 * Carries the three subject traits as one serializable value set by the constructor. A default
 * instance holds each enum's zero value.
 */
namespace EvmeDex.Enroll.Interfaces
{
    using System;

    [Serializable]
    public struct EtpSubjectTraits
    {
        /// <summary>
        /// The this() call is needed so the struct's auto-properties can be assigned in the
        /// constructor.
        /// </summary>
        public EtpSubjectTraits(EtpSubjectType subjectType, EtpCompetitorType competitorType, EtpPermissions permissions)
            : this()
        {
            SubjectType = subjectType;
            CompetitorType = competitorType;
            Permissions = permissions;
        }

        public EtpSubjectType SubjectType { get; private set; }

        public EtpCompetitorType CompetitorType { get; private set; }

        public EtpPermissions Permissions { get; private set; }

        public override string ToString()
        {
            // Doubled braces print literal braces, as in {SubjectType = 'X', CompetitorType = 'Y',
            // Permissions = Z}.
            return String.Format("{{SubjectType = '{0}', CompetitorType = '{1}', Permissions = {2}}}", SubjectType, CompetitorType, Permissions);
        }
    }
}
