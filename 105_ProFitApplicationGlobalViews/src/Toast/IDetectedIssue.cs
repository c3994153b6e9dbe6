/*
 * An issue with its details text and a severity of Warning, Error or Fatal.
 */
using System;
using System.Runtime.CompilerServices;

namespace ProFit.Application.GlobalViews.Toast
{
    public interface IDetectedIssue
    {
        string Details { get; }

        IssueType Type { get; }
    }

    public enum IssueType
    {
        Warning,
        Error,
        Fatal
    }
}
