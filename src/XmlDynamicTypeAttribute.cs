/*
 * Empty marker attribute, applied to XmlGameProfile and XmlGameTrackSetting.
 */
using System;

#pragma warning disable 1591

public class XmlDynamicTypeAttribute : Attribute
{
}
