using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Isam.Esent;
using Microsoft.Isam.Esent.Interop;
using Xunit;

public class EsentErrorExceptionTests
{
	[Fact]
	public void CaughtAsBaseAndSerializedKeepsMessageAndError()
	{
		// The exception is caught as the base type, then round-tripped through BinaryFormatter.
		// Both the message and the Error code must survive.
		var caught = Assert.ThrowsAny<EsentException>((Action)(() => throw new EsentErrorException("Out of memory", -1011)));
		var formatter = new BinaryFormatter();
		using var stream = new MemoryStream();
		formatter.Serialize(stream, caught);
		stream.Position = 0;
		var copy = Assert.IsType<EsentErrorException>(formatter.Deserialize(stream));
		Assert.Equal("Out of memory", copy.Message);
		Assert.Equal(-1011, copy.Error);
	}
}
