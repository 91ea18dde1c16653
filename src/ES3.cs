/*
 * Declares two empty marker attributes for fields, properties or classes; they carry no data and
 * only tag their target.
 */
using System;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
public class ES3Serializable : Attribute
{
	public ES3Serializable ()
	{
	}
}


[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
public class ES3NonSerializable : Attribute
{
	public ES3NonSerializable ()
	{
	}
}
