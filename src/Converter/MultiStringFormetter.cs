/*
 * Adds nothing to BrandStringProvider; all behaviour comes from that base class.
 */
using Prism.Setup.UX.Branding;
using System;

namespace Prism.Setup.UX.Converter
{
    public class MultiStringFormetter : BrandStringProvider
	{

	}
}
