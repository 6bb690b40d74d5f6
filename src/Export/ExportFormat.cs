/*
 * Declares the two export formats, PDF and Word, as an enum.
 */
namespace PcInfo.Export;

public enum ExportFormat { Pdf, Word }
