/*
 * ApplicationException carrying a settable Side. Side keeps its default until assigned, because
 * the only constructor takes no arguments.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Communications.Exceptions
{    
    public class StartFittingCancelException : ApplicationException
    {
        public Side Side { get; set; }

        public StartFittingCancelException()
            : base()
        {
            
        }
    }
}
