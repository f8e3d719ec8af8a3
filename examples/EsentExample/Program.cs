// Example: throws an EsentErrorException and catches it as an EsentException.
using System;
using Microsoft.Isam.Esent;
using Microsoft.Isam.Esent.Interop;

namespace EsentExample
{
	static class Program
	{
		static void Main()
		{
			try
			{
				throw new EsentErrorException("The record was not found.", -1601);
			}
			catch (EsentException e)
			{
				Console.WriteLine(e.Message + " (error " + ((EsentErrorException)e).Error + ")");
			}
		}
	}
}
