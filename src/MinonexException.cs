/*
 * Framework exception with the three standard constructors; tests expect it for unknown update
 * property names and missing stored assemblies.
 */
using System;

namespace Minonex
{
    /// <summary>
    /// 前 缀：MinonexException
    /// 功能描述：框架及生成的持久化管理器抛出的异常
    /// </summary>
    [Serializable]
    public class MinonexException : Exception
    {
        public MinonexException()
        {
        }

        public MinonexException(string message)
            : base(message)
        {
        }

        public MinonexException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
