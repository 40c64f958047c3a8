/*
 * A flow-document paragraph that stores the source language of its code in a dependency property
 * and is drawn with a thin black border while disabled for input.
 */
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;

namespace Codeplex.WikiEditor
{
    public class FormattedCode : Paragraph
    {
        #region 定義済み変数

        public enum CodeTypes
        {
            ASPX_Csharp,
            ASPX_VBNET,
            ASHX,
            Csharp,
            Cpp,
            VBNET,
            HTML,
            SQL,
            JAVA,
            JAVASCRIPT,
            XML,
            PHP,
            CSS
        }

        /// <summary>
        /// Registering it as a dependency property lets bindings and styles set the language, and
        /// the metadata default is Csharp.
        /// </summary>
        public static readonly DependencyProperty CodeFormatProperty
            = DependencyProperty.Register("CodeFormat", typeof(CodeTypes), typeof(FormattedCode), new PropertyMetadata(CodeTypes.Csharp));

        #endregion

        #region プロパティ

        /// <summary>
        /// コードフォーマットの指定
        /// </summary>
        public CodeTypes CodeFormat
        {
            get { return (CodeTypes)GetValue(CodeFormatProperty); }
            set { SetValue(CodeFormatProperty, value); }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormattedCode()
        {
            // This sets a local value, which takes precedence over any style setter for
            // CodeFormat.
            this.CodeFormat = CodeTypes.Csharp;

            this.BorderBrush = Brushes.Black;
            this.BorderThickness = new Thickness(1);
            this.IsEnabled = false;
        }

        #endregion
    }
}
