using System;
using System.Runtime.InteropServices;

namespace imgW
{
	/// <summary>
	/// Win32APIを定義したクラス
	/// </summary>
	public static class Win32API
	{
		///デバイスコンテキストハンドルを解放し、他のアプリケーションが使用できる
		///ようにします。
		/// <summary>
		/// システムデバイスコンテキストのハンドル
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern IntPtr DeleteDC(IntPtr hdc);

		///指定したデバイスコンテキストにある、指定したオブジェクトを削除します。
		/// <summary>
		/// ハンドルを識別する論理ペン、ブラシ、フォント、ビットマップ、
		/// リージョン、またはパレット
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern IntPtr DeleteObject(IntPtr hObject);

		///指定されたデバイスコンテキストから異なるデバイスコンテキストに、
		///長方形領域を転送します。ビットマップをオブジェクトに結合する方法を決め
		///転送ビットマップ値に指定されたラスターオペレーションコードによって、
		///デバイスコンテキストのビットマップは背景色と前景色を使用して結合され
		///ます。
		/// <summary>
		/// 出力デバイスデバイスコンテキストのハンドル
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest,
					int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc,
					int dwRop);

		///ビットマップ上の出力デバイスに互換性のビットマップを作成します。は任
		///意のデバイスのための書き込みをサポートするのに使用することができる返
		///された    ビットマップ。
		/// <summary>
		/// 出力デバイスデバイスコンテキストのハンドル
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc,
									int nWidth, int nHeight);

		///ウィンドウの DC からのウィンドウはこのデバイスコンテキストは、指定さ
		///れたデバイスまたはアプリケーションデバイスのために互換性のある表示項目
		///リストを保持するメモリデバイスコンテキストを作成します。
		/// <summary>
		/// 出力デバイスコンテキストのハンドル
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

		///指定したデバイスコンテキスト (DC) 内に、指定したオブジェクトを選択し
		///ます。新しいオブジェクトにより、同じタイプの前のオブジェクトが置き換え
		///られます。
		/// <summary>
		/// デバイスコンテキストのハンドル
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobjBmp);

		///デスクトップ ウィンドウのハンドルを取得します。デスクトップ ウィンド
		///ウは、アイコンを除き切り取った、デスクトップイメージ全体のスペースを
		///覆い隠します。デスクトップ ウィンドウは、他のすべてのウィンドウの親ウ
		///ィンドウです。
		[DllImport("user32.dll")]
		public static extern IntPtr GetDesktopWindow();

		///クライアント領域のデバイスコンテキスト(DC)のハンドル、またはウィンド
		///ウ全体に渡されるハンドルを取得します。
		/// <summary>
		/// デバイスコンテキストを取得する対象となるウィンドウのハンドル。
		/// このパラメーターが NULL の場合は、GetDC によって、
		/// ウィンドウ全体に対して、ディスプレイの DC が取得されます。
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr GetDC(IntPtr hWnd);

		///システムメトリックスもしくは構成設定を取得します。すべてのシステムメ
		///トリックス値はピクセルで指定します。
		[DllImport("user32.dll")]
		public static extern int GetSystemMetrics(int nIndex);

		///デバイスコンテキストを取り除きます。アプリケーションは指定したデバ
		///イスコンテキストによる使用を取りやめることができます。
		/// <summary>
		/// 解放対象となる DC を取得したウィンドウのハンドル
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDC);
	}
}
