namespace LANNENIA.Rendering.Builders.TxLineGeometry;
