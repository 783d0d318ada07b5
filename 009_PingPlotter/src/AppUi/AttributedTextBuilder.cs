using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace AppUi
{
	/// <summary>
	/// Builds an attributed string: a text with its font, colour, alignment, line break mode and line height.
	/// </summary>
	public class AttributedTextBuilder
	{
		private readonly NSMutableDictionary attributes = new NSMutableDictionary();
		private readonly NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle();
		private string text;
		private bool bold;

		public AttributedTextBuilder(string text = "", NSDictionary attributes = null)
		{
			this.text = text;
			if (attributes != null)
			{
				foreach (var attribute in attributes)
					this.attributes.Add(attribute.Key, attribute.Value);
			}
			this.attributes.Add(NSStringAttributeKey.ParagraphStyle, paragraphStyle);
		}

		public AttributedTextBuilder Text(string value)
		{
			text = value;
			return this;
		}

		public AttributedTextBuilder Font(NSFont value)
		{
			attributes.Add(NSStringAttributeKey.Font, value);
			return this;
		}

		public AttributedTextBuilder Color(NSColor value)
		{
			attributes.Add(NSStringAttributeKey.ForegroundColor, value);
			return this;
		}

		public AttributedTextBuilder Alignment(NSTextAlignment value)
		{
			paragraphStyle.Alignment = value;
			return this;
		}

		public AttributedTextBuilder WithLineBreakMode(NSLineBreakMode value)
		{
			paragraphStyle.LineBreakMode = value;
			return this;
		}

		public AttributedTextBuilder LineHeight(nfloat multiple)
		{
			paragraphStyle.LineHeightMultiple = multiple;
			return this;
		}

		public AttributedTextBuilder Bold()
		{
			bold = true;
			return this;
		}

		public NSMutableAttributedString Build()
		{
			var result = new NSMutableAttributedString(text, attributes);
			if (bold)
				result.ApplyFontTraits(NSFontTraitMask.Bold, new NSRange(0, result.Length));
			return result;
		}
	}

	public static class AttributedStringHelper
	{
		public static CGSize GetSize(NSAttributedString text)
		{
			return text.Size;
		}

		public static void SetForegroundColor(NSMutableAttributedString text, NSColor color)
		{
			text.AddAttribute(NSStringAttributeKey.ForegroundColor, color, new NSRange(0, text.Length));
		}
	}
}
