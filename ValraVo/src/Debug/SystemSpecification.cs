using System;
using System.Text;

namespace ValraVo.Debug
{
    /// <summary>
    /// A SystemSpecification for Debug.
    /// </summary>
	public static class SystemSpecification
	{
        /// <summary>
        /// A string representing processor count.
        /// </summary>
	    public static string Specifications
	    {
	        get
	        {
	            // Built anew on each read. AppendLine leaves a trailing newline after the
	            // processor count.
	            var k = new StringBuilder();

                k.AppendLine("Processor count: " + System.Environment.ProcessorCount);

	            return k.ToString();
	        }
	    }
	}
}
