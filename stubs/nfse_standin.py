#!/usr/bin/env python3
# Stand-in for the national NFS-e services (SEFIN Nacional and ADN, production and homologation)
# and for the licence server, for tests and tries on a machine that reaches neither.
# Started by stubs/standin.sh. The library reaches it through its own `proxy` argument: a
# CONNECT to one of the four hosts opens a TLS tunnel in which that host's routes are served;
# the licence SOAP endpoint is served as plain HTTP on the same port and always refuses.
# The host name tells the environment (producaorestrita = tpAmb 2, else 1). State lives in memory.
# Signatures are checked for presence and reference, not verified cryptographically. Mono sends
# no client certificate, so ADN distribution lists every document of the environment.
import base64, csv, gzip, json, os, re, ssl, sys, threading, time, xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
PORT = int(os.environ.get("NFSE_STANDIN_PORT", "18080"))
NS = "http://www.sped.fazenda.gov.br/nfse"
DS = "http://www.w3.org/2000/09/xmldsig#"
HOSTS = ("sefin.nfse.gov.br", "sefin.producaorestrita.nfse.gov.br",
         "adn.nfse.gov.br", "adn.producaorestrita.nfse.gov.br")
VERSAO = "standin-1.0"

lock = threading.Lock()
# One state per environment: issued NFS-e by key, DPS Ids used, and distributed documents.
state = {amb: {"nfse": {}, "dps_ids": set(), "docs": []} for amb in (1, 2)}
with open(os.path.join(HERE, "municipios.csv"), encoding="utf-8") as f:
    municipios = {linha.pop("codMun"): {campo: valor == "true" if valor in ("true", "false") else int(valor)
                                        for campo, valor in linha.items()}
                  for linha in csv.DictReader(l for l in f if not l.startswith("#"))}


def agora():
    return time.strftime("%Y-%m-%dT%H:%M:%S-03:00", time.localtime())


def gz64(texto):
    return base64.b64encode(gzip.compress(texto.encode("utf-8"))).decode("ascii")


def ungz64(dados):
    return gzip.decompress(base64.b64decode(dados)).decode("utf-8")


def q(tag):
    return "{%s}%s" % (NS, tag)


def texto(elem, caminho):
    achado = elem.find("/".join(q(parte) for parte in caminho.split("/")))
    return (achado.text or "").strip() if achado is not None else ""


def dv_mod11(numero):
    soma, peso = 0, 2
    for digito in reversed(numero):
        soma += int(digito) * peso
        peso = 2 if peso == 9 else peso + 1
    resto = soma % 11
    return "0" if resto < 2 else str(11 - resto)


def verificar_assinatura(raiz, info):
    """Error text when the document carries no signature over the element `info`, else ''."""
    assinatura = raiz.find("{%s}Signature" % DS)
    if assinatura is None:
        return "documento sem assinatura"
    ref = assinatura.find("{%s}SignedInfo/{%s}Reference" % (DS, DS))
    if ref is None or ref.get("URI") != "#" + info.get("Id", ""):
        return "a assinatura nao referencia " + info.tag.split("}")[1]
    for parte in ("{%s}SignedInfo/{%s}Reference/{%s}DigestValue" % (DS, DS, DS),
                  "{%s}SignatureValue" % DS, "{%s}KeyInfo/{%s}X509Data/{%s}X509Certificate" % (DS, DS, DS)):
        if not (assinatura.findtext(parte) or "").strip():
            return "assinatura incompleta"
    return ""


def envolver(raiz, info, id_, campos, assinado):
    """A document `raiz`/`info` holding the fields and, verbatim, the signed XML it answers."""
    corpo = "".join("<%s>%s</%s>" % (tag, valor, tag) for tag, valor in campos)
    assinado = re.sub(r"^\s*<\?xml[^>]*\?>\s*", "", assinado)
    return ('<?xml version="1.0" encoding="UTF-8"?><%s xmlns="%s" versao="1.00"><%s Id="%s">%s%s</%s></%s>'
            % (raiz, NS, info, id_, corpo, assinado, info, raiz))


def sefin(amb, **campos):
    """A SEFIN answer: the environment, version and processing time, then the given fields."""
    return dict(tipoAmbiente=amb, versaoAplicativo=VERSAO, dataHoraProcessamento=agora(), **campos)


def distribuir(st, chave, tipo, xml, evento=None):
    st["docs"].append({"NSU": len(st["docs"]) + 1, "ChaveAcesso": chave, "TipoDocumento": tipo,
                       "TipoEvento": evento, "ArquivoXml": gz64(xml), "DataHoraGeracao": agora()})


def emitir(amb, corpo):
    """POST /SefinNacional/nfse: validates the signed DPS and issues the NFS-e."""
    try:
        dps_xml = ungz64(json.loads(corpo)["dpsXmlGZipB64"])
        raiz = ET.fromstring(dps_xml.encode("utf-8"))
    except Exception as erro:
        return 400, {"erros": [{"codigo": "E0001", "descricao": "DPS ilegivel: %s" % erro}]}
    info = raiz.find(q("infDPS"))
    id_dps = info.get("Id", "") if info is not None else ""
    erros = []
    if raiz.tag != q("DPS") or info is None or not re.fullmatch(r"DPS\d{42}", id_dps):
        erros.append(("E0002", "DPS sem infDPS ou com Id invalido"))
    else:
        falha = verificar_assinatura(raiz, info)
        if falha:
            erros.append(("E0714", falha))
        if texto(info, "tpAmb") != str(amb):
            erros.append(("E0003", "tpAmb da DPS nao corresponde a este ambiente"))
        doc = texto(info, "prest/CNPJ") or texto(info, "prest/CPF")
        if not re.fullmatch(r"\d{14}|\d{11}", doc):
            erros.append(("E0004", "CNPJ/CPF do prestador ausente ou invalido"))
    st = state[amb]
    with lock:
        if not erros and id_dps in st["dps_ids"]:
            erros.append(("E0014", "DPS ja utilizada para emitir uma NFS-e: " + id_dps))
        if erros:
            return 400, sefin(amb, idDPS=id_dps, erros=[{"codigo": c, "descricao": d} for c, d in erros])
        st["dps_ids"].add(id_dps)
        numero = len(st["nfse"]) + 1
        dh_emi = texto(info, "dhEmi")
        base = (texto(info, "cLocEmi").zfill(7) + "2" + ("2" if len(doc) == 14 else "1") + doc.zfill(14)
                + str(numero).zfill(13) + dh_emi[2:4] + dh_emi[5:7] + id_dps[-9:])
        chave = base + dv_mod11(base)
        nfse_xml = envolver("NFSe", "infNFSe", "NFS" + chave, (("nNFSe", numero), ("dhProc", agora()), ("ambGer", 2),
                                                               ("tpEmis", 1)), dps_xml)
        st["nfse"][chave] = {"xml": nfse_xml, "dps": info, "cancelada": False, "eventos": 0}
        distribuir(st, chave, "NFSE", nfse_xml)
    return 201, sefin(amb, idDps=id_dps, chaveAcesso=chave, nfseXmlGZipB64=gz64(nfse_xml))


def consultar(amb, chave):
    """GET /SefinNacional/nfse/{chave}."""
    nota = state[amb]["nfse"].get(chave)
    if nota is None:
        return 404, {"erro": {"codigo": "E2220", "descricao": "NFS-e nao encontrada: " + chave}}
    return 200, sefin(amb, chaveAcesso=chave, nfseXmlGZipB64=gz64(nota["xml"]))


def registrar_evento(amb, chave, corpo):
    """POST /SefinNacional/nfse/{chave}/eventos: records a cancellation (e101101)."""
    try:
        pedido_xml = ungz64(json.loads(corpo)["pedidoRegistroEventoXmlGZipB64"])
        raiz = ET.fromstring(pedido_xml.encode("utf-8"))
    except Exception as erro:
        return 400, {"erros": [{"codigo": "E0001", "descricao": "pedido ilegivel: %s" % erro}]}
    info = raiz.find(q("infPedReg"))
    st = state[amb]
    with lock:
        nota = st["nfse"].get(chave)
        assinatura = verificar_assinatura(raiz, info) if info is not None else ""
        if raiz.tag != q("pedRegEvento") or info is None:
            falha = ("E0002", "pedido sem infPedReg")
        elif assinatura:
            falha = ("E0714", assinatura)
        elif texto(info, "chNFSe") != chave:
            falha = ("E0840", "chNFSe do pedido difere da chave do recurso")
        elif texto(info, "tpAmb") != str(amb):
            falha = ("E0003", "tpAmb do pedido nao corresponde a este ambiente")
        elif info.find(q("e101101")) is None:
            falha = ("E0841", "evento nao suportado por este servico")
        elif nota is None:
            falha = ("E0842", "NFS-e inexistente: " + chave)
        elif nota["cancelada"]:
            falha = ("E0843", "NFS-e ja cancelada: " + chave)
        else:
            falha = None
        if falha:
            return 400, sefin(amb, erros=[{"codigo": falha[0], "descricao": falha[1]}])
        nota["cancelada"] = True
        nota["eventos"] += 1
        evento_xml = envolver("evento", "infEvento", "EVT%s101101%03d" % (chave, nota["eventos"]),
                              (("verAplic", VERSAO), ("ambGer", 2), ("nSeqEvento", nota["eventos"]),
                               ("dhProc", agora()), ("nDFe", len(st["docs"]) + 1)), pedido_xml)
        distribuir(st, chave, "EVENTO", evento_xml, "CANCELAMENTO")
    return 201, sefin(amb, eventoXmlGZipB64=gz64(evento_xml))


def pdf_texto(linhas):
    """A one-page PDF showing the lines, written in plain PDF syntax."""
    def esc(s):
        return s.replace("\\", "\\\\").replace("(", "\\(").replace(")", "\\)")
    conteudo = "BT /F1 11 Tf 50 800 Td 14 TL " + " ".join("(%s) '" % esc(l) for l in linhas) + " ET"
    dados = conteudo.encode("latin-1", "replace")
    objetos = [b"<< /Type /Catalog /Pages 2 0 R >>",
               b"<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
               b"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
               b"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
               b"<< /Length %d >>\nstream\n" % len(dados) + dados + b"\nendstream"]
    saida = bytearray(b"%PDF-1.4\n")
    posicoes = []
    for n, obj in enumerate(objetos, 1):
        posicoes.append(len(saida))
        saida += b"%d 0 obj\n" % n + obj + b"\nendobj\n"
    xref = len(saida)
    saida += b"xref\n0 %d\n0000000000 65535 f \n" % (len(objetos) + 1)
    saida += b"".join(b"%010d 00000 n \n" % p for p in posicoes)
    saida += b"trailer\n<< /Size %d /Root 1 0 R >>\nstartxref\n%d\n%%%%EOF\n" % (len(objetos) + 1, xref)
    return bytes(saida)


def danfse(amb, chave):
    """GET /danfse/{chave}: the DANFSe of an issued NFS-e as PDF."""
    nota = state[amb]["nfse"].get(chave)
    if nota is None:
        return 404, {"erro": {"codigo": "E2220", "descricao": "NFS-e nao encontrada: " + chave}}
    d = nota["dps"]
    def parte(papel):
        return "%s %s" % (texto(d, papel + "/CNPJ") or texto(d, papel + "/CPF"), texto(d, papel + "/xNome"))
    linhas = ["DANFSe - Documento Auxiliar da NFS-e" + (" (CANCELADA)" if nota["cancelada"] else ""),
              "Chave de acesso: " + chave,
              "Prestador: " + parte("prest"),
              "Tomador: " + parte("toma"),
              "Servico: %s %s" % (texto(d, "serv/cServ/cTribNac"), texto(d, "serv/cServ/xDescServ")),
              "Valor do servico: R$ " + texto(d, "valores/vServPrest/vServ")]
    return 200, pdf_texto(linhas)


def distribuicao(amb, nsu):
    """GET /contribuintes/DFe/{nsu}: documents distributed after that NSU, 50 at most."""
    with lock:
        lote = [dict(doc) for doc in state[amb]["docs"] if doc["NSU"] > nsu][:50]
    resposta = {"TipoAmbiente": "PRODUCAO" if amb == 1 else "HOMOLOGACAO", "VersaoAplicativo": VERSAO,
                "DataHoraProcessamento": agora(), "Alertas": [], "LoteDFe": lote}
    if not lote:
        resposta.update(StatusProcessamento="NENHUM_DOCUMENTO_LOCALIZADO",
                        Erros=[{"Codigo": "E2220", "Descricao": "Nenhum documento localizado apos o NSU %d" % nsu}])
        return 404, resposta
    resposta.update(StatusProcessamento="DOCUMENTOS_LOCALIZADOS", Erros=[])
    return 200, resposta


def convenio(cod_mun):
    """GET /parametrizacao/{codMun}/convenio/: the flags of a municipality in municipios.csv."""
    parametros = municipios.get(cod_mun)
    if parametros is None:
        return 404, {"mensagem": "Municipio %s nao possui convenio" % cod_mun, "parametrosConvenio": None}
    return 200, {"parametrosConvenio": parametros, "mensagem": "Parametros do convenio do municipio " + cod_mun}


def licenca(corpo):
    """Licence SOAP endpoint: GetValidadeLicenca always answers with an empty result."""
    if b"GetValidadeLicenca" not in corpo:
        return 500, "text/xml", soap("<soap:Fault><faultcode>soap:Client</faultcode>"
                                     "<faultstring>operacao desconhecida</faultstring></soap:Fault>")
    return 200, "text/xml; charset=utf-8", soap('<GetValidadeLicencaResponse xmlns="http://tempuri.org/">'
                                                "<GetValidadeLicencaResult /></GetValidadeLicencaResponse>")


def soap(corpo):
    return ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/">'
            "<soap:Body>%s</soap:Body></soap:Envelope>" % corpo).encode("utf-8")


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    host = None  # set once a CONNECT has opened the tunnel

    def log_message(self, formato, *args):
        sys.stderr.write("%s %s\n" % (self.host or "-", formato % args))

    def responder(self, status, corpo, tipo="application/json; charset=utf-8"):
        if not isinstance(corpo, bytes):
            corpo = json.dumps(corpo, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", tipo)
        self.send_header("Content-Length", str(len(corpo)))
        self.end_headers()
        self.wfile.write(corpo)

    def corpo(self):
        return self.rfile.read(int(self.headers.get("Content-Length") or 0))

    def do_CONNECT(self):
        host, _, porta = self.path.partition(":")
        if self.host or host not in HOSTS or porta != "443":
            self.responder(403, {"erro": "host nao atendido: " + self.path})
            return
        self.send_response(200, "Connection established")
        self.end_headers()
        self.wfile.flush()
        # The rest of the connection is TLS as that host; handle() goes on reading requests from it.
        self.connection = self.server.tls.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile("rb")
        self.wfile = self.connection.makefile("wb", buffering=0)
        self.host = host
        self.close_connection = False

    def rota(self, metodo):
        if self.host is None:
            if metodo == "POST" and self.path == "/WS/ControleLicencasWS.wso":
                status, tipo, corpo = licenca(self.corpo())
                return self.responder(status, corpo, tipo)
            return self.responder(404, {"erro": "rota desconhecida"})
        amb = 2 if "producaorestrita" in self.host else 1
        caminho = self.path.split("?")[0]
        dfe = "DFe" if amb == 2 else "Dfe"
        m = None
        if self.host.startswith("sefin."):
            if metodo == "POST" and caminho == "/SefinNacional/nfse":
                return self.responder(*emitir(amb, self.corpo()))
            m = re.fullmatch(r"/SefinNacional/nfse/(\d{50})(/eventos)?", caminho)
            if m and metodo == "GET" and not m.group(2):
                return self.responder(*consultar(amb, m.group(1)))
            if m and metodo == "POST" and m.group(2):
                return self.responder(*registrar_evento(amb, m.group(1), self.corpo()))
        elif metodo == "GET":
            m = re.fullmatch(r"/danfse/(\d{50})", caminho)
            if m:
                status, corpo = danfse(amb, m.group(1))
                return self.responder(status, corpo, "application/pdf" if status == 200 else "application/json")
            m = re.fullmatch(r"/contribuintes/%s/(-?\d+)" % dfe, caminho)
            if m:
                return self.responder(*distribuicao(amb, int(m.group(1))))
            m = re.fullmatch(r"/parametrizacao/(\d+)/convenio/?", caminho)
            if m:
                return self.responder(*convenio(m.group(1)))
        self.responder(404, {"erro": {"codigo": "404", "descricao": "rota desconhecida: " + caminho}})

    def do_GET(self):
        self.rota("GET")

    def do_POST(self):
        self.rota("POST")


def main():
    certs = os.path.join(HERE, "certs")
    servidor = ThreadingHTTPServer(("127.0.0.1", PORT), Handler)
    servidor.daemon_threads = True
    tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    tls.load_cert_chain(os.path.join(certs, "server.crt"), os.path.join(certs, "server.key"))
    tls.load_verify_locations(os.path.join(certs, "ca.crt"))
    tls.verify_mode = ssl.CERT_OPTIONAL
    servidor.tls = tls
    print("NFS-e stand-in on 127.0.0.1:%d" % PORT, flush=True)
    servidor.serve_forever()


if __name__ == "__main__":
    main()
